/*
 * Drives one Salesforce Bulk API 2.0 ingest job over REST, and also serves as the JSON model for
 * the job records the API returns. A caller uses one instance in order. CreateUpsertJob posts the
 * job settings and keeps the returned id and contentUrl, and UploadJobData puts CSV text to that
 * contentUrl. CloseJob then patches the state to UploadComplete, after which GetJobResult and the
 * three result getters read status and CSV outcomes by id. Every call takes the pod host prefix, a
 * bearer session id and a shared HttpClient. Any non-success status throws from
 * EnsureSuccessStatusCode instead of returning false.
 */
using System.Threading.Tasks;
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace VELTEVIK.Connection.SfBulkApi
{
    /// <summary>
    /// One instance carries a job across all its calls: id and contentUrl written by one method are
    /// read by the next, so calls on the same instance must not overlap.
    /// </summary>
    public class Job
    {
        /*
         * https://developer.salesforce.com/docs/atlas.en-us.api_bulk_v2.meta/api_bulk_v2/bulk_api_2_get_all_jobs.htm
         * {
                "records" : [ {
                "apexProcessingTime" : 0,
                "apiActiveProcessingTime" : 0,
                "apiVersion" : 42.0,
                "columnDelimiter" : "COMMA",
                "concurrencyMode" : "Serial",
                "contentType" : "CSV",
                "contentUrl": "services/data/v42.0/jobs/ingest/75034000000N6XfAAK/batches",
                "createdById" : "005b00000018jy1AAA",
                "createdDate" : "2016-04-01T20:52:10.000+0000",
                "externalIdFieldName" : "account_External_ID__c",
                "id" : "7503400000076FkAAI",
                "jobType" : "V2Ingest",
                "lineEnding" : "LF",
                "numberBatchesCompleted" : 3,
                "numberBatchesFailed" : 0,
                "numberBatchesInProgress" : 0,
                "numberBatchesQueued" : 0,
                "numberBatchesTotal" : 3,
                "numberRecordsFailed" : 0,
                "numberRecordsProcessed" : 300,
                "numberRetries" : 0,
                "object" : "Account",
                "operation" : "insert",
                "state" : "JobComplete",
                "systemModstamp" : "2016-04-01T20:53:00.000+0000",
                "totalProcessingTime" : 0
            } ],
            "done" : true
            }
        */
        //Opertion for JSON deserialization
        public string id { get; set; }
        /// <summary>
        /// String properties set to null are left out of request bodies, because both serializing
        /// calls use NullValueHandling.Ignore; CreateUpsertJob fills these and CloseJob clears
        /// them.
        /// </summary>
        public string columnDelimiter { get; set; }
        public string externalIdFieldName { get; set; }
        public string contentType {get;set;}
        public string lineEnding {get;set;}

        // special field name expectedby Salesforce API via attribute
        [JsonProperty("object")]
        public string Object {get;set;}
        public string operation {get;set;}
        public string apiVersion {get;set;}
        public string contentUrl {get;set;}
        
        public string creatdByid { get; set; }

        // JsonIgnore and seperate date only values from the rest request data supplying (from SfBulkAPI)
        [JsonIgnore]
        public DateTime createdDate { get; set; }
            


       /// <summary>
       /// Each numeric or date field is JsonIgnore'd and filled through a private set-only twin
       /// carrying the JSON name, so deserializing a response fills it while serializing never
       /// emits it. Value types are never null, so without this, NullValueHandling.Ignore would not
       /// drop them and request bodies would carry defaults such as 0 or DateTime.MinValue.
       /// </summary>
       [JsonProperty("createdDate")]
       private DateTime createdDateAlternateSetter 
        {
            set { createdDate = value;}
        }
        public string state { get; set; }

        [JsonIgnore]
        public DateTime systemModstamp { get; set; }
        [JsonProperty("systemModstamp")]
        private DateTime systemModstampAlternateSetter
        {
            set {systemModstamp = value; }
        }
       


        // https://json.net/docs/supported-types/
        [JsonIgnore]
        public Int64 apexProcessingTime {get; set;}

        [JsonProperty("apexProcessingTime")]
        private Int64 apexProcessingTimeAlternateSetter 
        {
            set {apexProcessingTime =value; }
        }

        [JsonIgnore]
        public Int64 apiActiveProcessingtime {get; set;}

        [JsonProperty("apiActiveProcessingTime")]
        private Int64 apiActiveProcessingtimeAlternateSetter 
        {
                set {apiActiveProcessingtime = value;}
        }


        [JsonIgnore]
        public int numberRecordsFailed {get;set;}

        [JsonProperty("numberRecordsFailed")]
        private int numberRecordsFailedAlternateSetter 
        {
            set {numberRecordsFailed = value ;}
        }

        [JsonIgnore]
        public int numberRecordsProcessed {get;set;}

        [JsonProperty("numberRecordsProcessed")]
        private int numberRecordsProcessedAlternateSetter 
        {
            set {numberRecordsProcessed = value ;}
        }

        [JsonIgnore]
        public int retries {get;set;}
        /// <summary>
        /// This setter is public unlike its siblings, but having no getter it is still only read
        /// from JSON, never written.
        /// </summary>
        [JsonProperty("retries")]
        public int retriesAlternateSetter {
            set { retries = value ;}
        }

        [JsonIgnore]
        public Int64 totalProcessingTime {get; set;}

        [JsonProperty("totalProcessingTime")]
        private Int64 totalProcessingTimeAlternateSetter 
        {
            set {totalProcessingTime = value; }
        }

        /// <summary>
        /// errorMessage is a plain string, so it is both read from responses and, when non-null,
        /// sent in the CreateUpsertJob and CloseJob bodies.
        /// </summary>
        public string errorMessage {get; set;}

        [JsonIgnore]
        public bool IsDone 
        {
            get {
                // Aborted, Failed and JobComplete end a job. Any other state, including null
                // before a response has been read, gives false, so a poller keeps waiting.
                if (state=="Aborted" || state=="Failed" || state=="JobComplete") { return true;}
                else {return false;}
                }
        }
        /// <summary>
        /// ToString on these members yields the exact text written into the JSON, such as COMMA,
        /// CSV, upsert and CRLF, so member names must match the API's spelling.
        /// </summary>
        public enum ConcurrencyModeEnum { Parallel, Serial }
        public enum ContentType { CSV }
        public enum OperationEnum { insert, delete, update, upsert }
        public enum ColumnDelimiterEnum { BACKQUOTE, CARET, COMMA, PIPE, SEMICOLON, TAB }
        public enum LineEndingEnum { LF, CRLF }

        /// <summary>
        /// Sets the job settings on this instance, posts them, and stores the server's id and
        /// contentUrl for later calls. Any other string field already non-null here, such as state
        /// or errorMessage, is sent as well.
        /// </summary>
        public async Task<bool> CreateUpsertJob(String targetObject, string ClientNumber, string UrlPod, string SessionID, HttpClient bulkClient)
        {
            //create new job object based on this Job.cs defintion.
            columnDelimiter = Job.ColumnDelimiterEnum.COMMA.ToString();
            contentType = Job.ContentType.CSV.ToString();
            // With ClientNumber "42" this gives "veltevik_refid42__c". That field must exist as an
            // external id on targetObject, or the create call fails.
            externalIdFieldName = "veltevik_refid"+ClientNumber+"__c";
            Object = targetObject;
             // tight binding of upsert op here 
            operation=Job.OperationEnum.upsert.ToString();
            lineEnding = Job.LineEndingEnum.CRLF.ToString();

            // For targetObject "Account" this yields
            // {"columnDelimiter":"COMMA","externalIdFieldName":"veltevik_refid42__c","contentType":"CSV","lineEnding":"CRLF","object":"Account","operation":"upsert"},
            // with properties in declaration order.
            HttpContent requestContent = new StringContent(JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings{ NullValueHandling = NullValueHandling.Ignore}), 
                                                        System.Text.Encoding.UTF8, "application/json");

            string uURL ="https://" + UrlPod + ".salesforce.com/services/data/v42.0/jobs/ingest";

            HttpRequestMessage newBulkRequest = new HttpRequestMessage(HttpMethod.Post, uURL);
            newBulkRequest.Headers.Add("Authorization","Bearer "+ SessionID);
            newBulkRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            newBulkRequest.Content = requestContent;

            var bulkResult = await bulkClient.SendAsync(newBulkRequest);
            // A non-2xx status throws HttpRequestException here, so a returned true always means
            // the server accepted the job.
            bulkResult.EnsureSuccessStatusCode();
            string result = await bulkResult.Content.ReadAsStringAsync();
            Job jobResult = JsonConvert.DeserializeObject<Job>(result);
            // Only id and contentUrl are taken from the response; state and the other fields on
            // this instance keep their earlier values.
            id = jobResult.id;
            contentUrl = jobResult.contentUrl;
            return true;
            }

        // UploadJobData
        public async Task<bool> UploadJobData(string csv, string SessionID, string UrlPod, HttpClient bulkClient)
        {
            // Requires contentUrl from CreateUpsertJob, and sends the whole CSV in a single PUT.
            HttpContent requestContent = new StringContent(csv, System.Text.Encoding.UTF8, "text/csv");
            // Replacing the header drops the "; charset=utf-8" parameter StringContent added,
            // leaving a bare text/csv.
            requestContent.Headers.ContentType = new MediaTypeHeaderValue("text/csv");
            
            // contentUrl is relative, such as services/data/v42.0/jobs/ingest/<id>/batches, so it
            // is appended directly after the host's trailing slash.
            string uURL = "https://" + UrlPod + ".salesforce.com/" + contentUrl;
            HttpRequestMessage newBulkRequest = new HttpRequestMessage(HttpMethod.Put, uURL);

            newBulkRequest.Headers.Add("Authorization", "Bearer " + SessionID);
            newBulkRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/csv"));
            newBulkRequest.Content = requestContent;

            var bulkLoaderResult = await bulkClient.SendAsync(newBulkRequest);
            bulkLoaderResult.EnsureSuccessStatusCode();
            
            return true;
        }

        
        // closeJob >> build complete SfAPI JSON REST request from putting together what is already 
        // had so need to null a new job so serailization doesn't include these: 
        public async Task<bool> CloseJob(string SessionID, string UrlPod, HttpClient bulkClient)
        {
            //hold on to id var since this op set id=null too
            string jobId = id;
            // Clearing these keeps them out of the PATCH body, which then carries state.
            // apiVersion, creatdByid and errorMessage are not cleared and go along if non-null;
            // value-type fields never serialize.
            id =null;
            columnDelimiter = null;
            contentType = null;
            externalIdFieldName = null;
            lineEnding = null;
            Object=null;
            operation = null;
            contentUrl = null;
            // Setting UploadComplete is what tells the server the CSV is fully uploaded, so this
            // must follow UploadJobData.
            state = "UploadComplete";

            // build new request for the UploadCompelte.

            HttpContent requestContent = new StringContent(JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings{ NullValueHandling = NullValueHandling.Ignore}), 
                                                        System.Text.Encoding.UTF8, "application/json");

            // Uses the saved jobId, since id was cleared above.
            string uURL = "https://" + UrlPod + ".salesforce.com/services/data/v42.0/jobs/ingest/"+jobId;

            //Job has id that is required to put to this endpoing
            HttpRequestMessage newBulkRequest = new HttpRequestMessage(new HttpMethod("PATCH"), uURL);
            
            //https://docs.microsoft.com/en-us/dotnet/api/system.net.http.httpmethod.-ctor?view=netcore-3.1
            newBulkRequest.Headers.Add("Authorization","Bearer "+ SessionID);
            newBulkRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            newBulkRequest.Content = requestContent;

            var bulkCloseJobResult = await bulkClient.SendAsync(newBulkRequest);
            bulkCloseJobResult.EnsureSuccessStatusCode();
            string result = await bulkCloseJobResult.Content.ReadAsStringAsync();

            Job jobResult = JsonConvert.DeserializeObject<Job>(result);
            // Only state and id are restored. contentUrl and the job settings stay null, so
            // UploadJobData on this instance afterwards would target the bare host.
            state = jobResult.state;
            id = jobResult.id;

            return true;
        }
    
        // GetJobResult
        public async Task<Job> GetJobResult(string SessionID, string UrlPod, HttpClient bulkClient)
        {
            // Needs id from CreateUpsertJob or CloseJob. The result is a fresh Job and this
            // instance's state is not updated, so a poller checks IsDone on the returned object.
            string uURL = "https://" + UrlPod + ".salesforce.com/services/data/v42.0/jobs/ingest/"+id;

            //Job has id that is required to put to this endpoing
            HttpRequestMessage newBulkRequest = new HttpRequestMessage(HttpMethod.Get, uURL);
            newBulkRequest.Headers.Add("Authorization","Bearer "+ SessionID);
            newBulkRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            var bulkResult = await bulkClient.SendAsync(newBulkRequest);
            bulkResult.EnsureSuccessStatusCode();
            string result = await bulkResult.Content.ReadAsStringAsync();

            // deserialize and return this object that is equip with details built from the Sf bulk ops. 
            return JsonConvert.DeserializeObject<Job>(result);
        }

        // Success/failed/unprocessed methods. (stack for completeness)
        //https://developer.salesforce.com/docs/atlas.en-us.api_asynch.meta/api_asynch/get_job_status.htm
        public async Task<string> GetSucessfullRecordResults(string SessionID, string UrlPod, HttpClient bulkClient)
        {
            // Returns the raw CSV body. The three result getters differ only in the last path
            // segment, and all need id set.
            string uURL = "https://" + UrlPod + ".salesforce.com/services/data/v42.0/jobs/ingest/"+id+"/successfulResults/";

            //Job has id that is required to put to this endpoing
            HttpRequestMessage newBulkRequest = new HttpRequestMessage(HttpMethod.Get, uURL);
            newBulkRequest.Headers.Add("Authorization","Bearer "+ SessionID);
            newBulkRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/csv"));

            var bulkResult = await bulkClient.SendAsync(newBulkRequest);
            bulkResult.EnsureSuccessStatusCode();

            return await bulkResult.Content.ReadAsStringAsync();
        }

        public async Task<string> GetFailedRecordResults(string SessionID, string UrlPod, HttpClient bulkClient)
        {
            // Same request as the successful-results call, against the failedResults segment.
            string uURL = "https://" + UrlPod + ".salesforce.com/services/data/v42.0/jobs/ingest/"+id+"/failedResults/";

            //Job has id that is required to put to this endpoing
            HttpRequestMessage newBulkRequest = new HttpRequestMessage(HttpMethod.Get, uURL);
            newBulkRequest.Headers.Add("Authorization","Bearer "+ SessionID);
            newBulkRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/csv"));

            var bulkResult = await bulkClient.SendAsync(newBulkRequest);
            bulkResult.EnsureSuccessStatusCode();

            return await bulkResult.Content.ReadAsStringAsync();

        }

        public async Task<string> GetUnprocessedRecordResults(string SessionID, string UrlPod, HttpClient bulkClient)
        {
            // Same request again, against the unprocessedrecords segment.
            string uURL = "https://" + UrlPod + ".salesforce.com/services/data/v42.0/jobs/ingest/"+id+"/unprocessedrecords/";

            //Job has id that is required to put to this endpoing
            HttpRequestMessage newBulkRequest = new HttpRequestMessage(HttpMethod.Get, uURL);
            newBulkRequest.Headers.Add("Authorization","Bearer "+ SessionID);
            newBulkRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/csv"));

            var bulkResult = await bulkClient.SendAsync(newBulkRequest);
            bulkResult.EnsureSuccessStatusCode();

            return await bulkResult.Content.ReadAsStringAsync();
        }

    }
}
