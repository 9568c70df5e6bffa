// Stand-in for the CRM's bulk ingest REST API (services/data/vNN.N/jobs/ingest on the pod host), on loopback: keeps
// the upsert jobs and their states, takes the uploaded CSV, and once a job is closed parses it and upserts the
// records by the job's external-id field into its store (in memory, kept across jobs); answers the job info as JSON
// and the successful, failed and unprocessed records as CSV. Only the requests that VELTEVIK.Connection's
// SfBulkApi.Job sends; every request needs "Authorization: Bearer <session id>".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BulkIngestStandIn
{
    public class BulkIngestServer : IDisposable
    {
        private static readonly Regex Route = new Regex(@"^/services/data/v(\d+\.\d+)/jobs/ingest(?:/([^/]+)(?:/([^/]+))?)?/?$");
        private static readonly Dictionary<string, char> Delimiters = new Dictionary<string, char>
        {
            { "BACKQUOTE", '`' }, { "CARET", '^' }, { "COMMA", ',' }, { "PIPE", '|' }, { "SEMICOLON", ';' }, { "TAB", '\t' }
        };
        private static readonly Dictionary<string, string> LineEndings = new Dictionary<string, string> { { "LF", "\n" }, { "CRLF", "\r\n" } };

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly Dictionary<string, IngestJob> _jobs = new Dictionary<string, IngestJob>();
        // "<object>.<external-id field>" -> external id -> the record's fields (with its "Id")
        private readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> _store = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        private int _lastJob, _lastRecord;

        public readonly string SessionId;
        public readonly Uri BaseUri;

        /// <summary>Listens on http://host:port/ (port 0: a free one).</summary>
        public BulkIngestServer(string host, int port, string sessionId)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Parse(host), 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            SessionId = sessionId;
            BaseUri = new Uri("http://" + host + ":" + port + "/");
            _listener.Prefixes.Add(BaseUri.ToString());
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Reply reply;
            try { reply = Handle(context.Request); }
            catch (Exception e) { reply = Reply.Error(500, "UNKNOWN_EXCEPTION", e.Message); }
            byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
            context.Response.StatusCode = reply.Status;
            if (reply.ContentType != null) context.Response.ContentType = reply.ContentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private Reply Handle(HttpListenerRequest request)
        {
            if (request.Headers["Authorization"] != "Bearer " + SessionId) return Reply.Error(401, "INVALID_SESSION_ID", "Session expired or invalid");
            var match = Route.Match(request.Url.AbsolutePath);
            if (!match.Success) return Reply.Error(404, "NOT_FOUND", "The requested resource does not exist");
            string version = match.Groups[1].Value, jobId = match.Groups[2].Value, part = match.Groups[3].Value;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();

            lock (_lock)
            {
                if (jobId == "")
                {
                    // Only job creation is served on the collection path; a GET that lists the
                    // jobs, which the real ingest API answers, gets 405 in this stub.
                    return request.HttpMethod == "POST" ? CreateJob(version, body) : Reply.Error(405, "METHOD_NOT_ALLOWED", "HTTP Method '" + request.HttpMethod + "' not allowed. Allowed are POST");
                }
                IngestJob job;
                if (!_jobs.TryGetValue(jobId, out job)) return Reply.Error(404, "NOT_FOUND", "Job not found: " + jobId);
                // There is no DELETE case, so deleting a job, which the real API allows, gets 404
                // here.
                switch (request.HttpMethod + " " + part)
                {
                    case "PUT batches": return Upload(job, request.ContentType, body);
                    case "PATCH ": return Close(job, body);
                    case "GET ": return Reply.Json(200, job.Info());
                    case "GET successfulResults":
                        return Reply.Csv(job.Header == null ? "" : Csv.Write(new[] { "sf__Id", "sf__Created" }.Concat(job.Header), job.Successful));
                    case "GET failedResults":
                        return Reply.Csv(job.Header == null ? "" : Csv.Write(new[] { "sf__Id", "sf__Error" }.Concat(job.Header), job.Failed));
                    case "GET unprocessedrecords":
                        return Reply.Csv(job.State == "Failed" ? job.Data ?? "" : job.Header == null ? "" : Csv.Write(job.Header, new string[0][]));
                }
                return Reply.Error(404, "NOT_FOUND", "The requested resource does not exist");
            }
        }

        private Reply CreateJob(string version, string body)
        {
            JObject request;
            try { request = JObject.Parse(body); }
            catch (JsonException e) { return Reply.Error(400, "JSON_PARSER_ERROR", e.Message); }
            var job = new IngestJob
            {
                ApiVersion = version,
                Object = (string)request["object"],
                Operation = (string)request["operation"],
                ExternalIdFieldName = (string)request["externalIdFieldName"],
                ContentType = (string)request["contentType"] ?? "CSV",
                ColumnDelimiter = (string)request["columnDelimiter"] ?? "COMMA",
                LineEnding = (string)request["lineEnding"] ?? "LF",
            };
            if (string.IsNullOrEmpty(job.Object)) return Reply.Error(400, "INVALIDJOB", "InvalidJob : object is required");
            // Only upsert is accepted here, while the real API also takes insert, update, delete
            // and hardDelete jobs.
            if (job.Operation != "upsert") return Reply.Error(400, "INVALIDJOB", "InvalidJob : operation '" + job.Operation + "' is not served here (upsert only)");
            if (string.IsNullOrEmpty(job.ExternalIdFieldName)) return Reply.Error(400, "INVALIDJOB", "InvalidJob : an external id field must be given for upsert");
            if (job.ContentType != "CSV" || !Delimiters.ContainsKey(job.ColumnDelimiter) || !LineEndings.ContainsKey(job.LineEnding))
            {
                return Reply.Error(400, "INVALIDJOB", "InvalidJob : contentType, columnDelimiter or lineEnding is not valid");
            }
            job.Id = "750" + (++_lastJob).ToString("D12") + "AAA";
            job.CreatedDate = job.SystemModstamp = DateTime.UtcNow;
            job.State = "Open";
            _jobs.Add(job.Id, job);
            return Reply.Json(200, job.Info());
        }

        private Reply Upload(IngestJob job, string contentType, string body)
        {
            if (job.State != "Open" || job.Data != null) return Reply.Error(409, "INVALIDJOBSTATE", "Job data can be uploaded once, to an Open job (state " + job.State + ")");
            if (contentType == null || !contentType.StartsWith("text/csv")) return Reply.Error(400, "INVALID_CONTENT_TYPE", "Job data must be text/csv");
            job.Data = body;
            job.SystemModstamp = DateTime.UtcNow;
            return new Reply { Status = 201, Body = "" };
        }

        private Reply Close(IngestJob job, string body)
        {
            string state;
            try { state = (string)JObject.Parse(body)["state"]; }
            catch (JsonException e) { return Reply.Error(400, "JSON_PARSER_ERROR", e.Message); }
            // Only UploadComplete is served; the real API also lets a job be set to Aborted, which
            // this stub rejects with 400.
            if (state != "UploadComplete") return Reply.Error(400, "INVALIDJOBSTATE", "State '" + state + "' is not served here (UploadComplete only)");
            if (job.State != "Open") return Reply.Error(409, "INVALIDJOBSTATE", "Job is not Open (state " + job.State + ")");
            job.State = "UploadComplete";
            job.SystemModstamp = DateTime.UtcNow;
            ThreadPool.QueueUserWorkItem(_ => Process(job));
            return Reply.Json(200, job.Info());
        }

        /// <summary>Parses the job's data and upserts its records; a row without external id fails.</summary>
        private void Process(IngestJob job)
        {
            var watch = Stopwatch.StartNew();
            lock (_lock)
            {
                job.State = "InProgress";
                List<string[]> rows;
                try
                {
                    rows = Csv.Parse(job.Data ?? "", Delimiters[job.ColumnDelimiter], LineEndings[job.LineEnding], job.LineEnding);
                    if (rows.Count == 0) throw new FormatException("InvalidBatch : no job data was uploaded");
                }
                catch (FormatException e)
                {
                    job.State = "Failed";
                    job.ErrorMessage = e.Message;
                    job.SystemModstamp = DateTime.UtcNow;
                    return;
                }
                job.Header = rows[0];
                int key = Array.IndexOf(job.Header, job.ExternalIdFieldName);
                string storeKey = job.Object + "." + job.ExternalIdFieldName;
                Dictionary<string, Dictionary<string, string>> records;
                if (!_store.TryGetValue(storeKey, out records)) _store.Add(storeKey, records = new Dictionary<string, Dictionary<string, string>>());

                foreach (var row in rows.Skip(1))
                {
                    string externalId = key < 0 ? "" : row[key];
                    if (externalId == "")
                    {
                        job.Failed.Add(new[] { "", "MISSING_ARGUMENT:" + job.ExternalIdFieldName + " not specified:--" }.Concat(row).ToArray());
                        continue;
                    }
                    Dictionary<string, string> record;
                    bool created = !records.TryGetValue(externalId, out record);
                    if (created)
                    {
                        records.Add(externalId, record = new Dictionary<string, string> { { "Id", "a00" + (++_lastRecord).ToString("D12") + "AAA" } });
                    }
                    for (int i = 0; i < row.Length; i++) record[job.Header[i]] = row[i];
                    job.Successful.Add(new[] { record["Id"], created ? "true" : "false" }.Concat(row).ToArray());
                }
                job.NumberRecordsProcessed = rows.Count - 1;
                job.TotalProcessingTime = watch.ElapsedMilliseconds;
                job.State = "JobComplete";
                job.SystemModstamp = DateTime.UtcNow;
            }
        }

        private class IngestJob
        {
            public string Id, ApiVersion, Object, Operation, ExternalIdFieldName, ContentType, ColumnDelimiter, LineEnding, State, ErrorMessage;
            public DateTime CreatedDate, SystemModstamp;
            public string Data;
            public string[] Header;
            public readonly List<string[]> Successful = new List<string[]>(), Failed = new List<string[]>();
            public int NumberRecordsProcessed;
            public long TotalProcessingTime;

            public JObject Info()
            {
                // createdById, retries and apexProcessingTime are fixed values in this stub, and
                // apiActiveProcessingTime repeats totalProcessingTime, whereas the real API
                // reports them for each job.
                var info = new JObject
                {
                    ["id"] = Id, ["operation"] = Operation, ["object"] = Object, ["createdById"] = "005000000000001AAA",
                    ["createdDate"] = Date(CreatedDate), ["systemModstamp"] = Date(SystemModstamp), ["state"] = State,
                    ["externalIdFieldName"] = ExternalIdFieldName, ["concurrencyMode"] = "Parallel", ["contentType"] = ContentType,
                    ["apiVersion"] = double.Parse(ApiVersion, CultureInfo.InvariantCulture), ["jobType"] = "V2Ingest",
                    ["contentUrl"] = "services/data/v" + ApiVersion + "/jobs/ingest/" + Id + "/batches",
                    ["lineEnding"] = LineEnding, ["columnDelimiter"] = ColumnDelimiter,
                    ["numberRecordsProcessed"] = NumberRecordsProcessed, ["numberRecordsFailed"] = Failed.Count, ["retries"] = 0,
                    ["totalProcessingTime"] = TotalProcessingTime, ["apiActiveProcessingTime"] = TotalProcessingTime, ["apexProcessingTime"] = 0,
                };
                if (ErrorMessage != null) info["errorMessage"] = ErrorMessage;
                return info;
            }

            private static string Date(DateTime utc)
            {
                return utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'+0000'", CultureInfo.InvariantCulture);
            }
        }

        private class Reply
        {
            public int Status;
            public string ContentType, Body;

            public static Reply Json(int status, JToken body)
            {
                return new Reply { Status = status, ContentType = "application/json", Body = body.ToString(Formatting.None) };
            }

            public static Reply Csv(string body)
            {
                return new Reply { Status = 200, ContentType = "text/csv", Body = body };
            }

            public static Reply Error(int status, string errorCode, string message)
            {
                return Json(status, new JArray(new JObject { ["errorCode"] = errorCode, ["message"] = message }));
            }
        }
    }
}
