using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using BulkIngestStandIn;
using VELTEVIK.Connection.SfBulkApi;

namespace VELTEVIK.Connection.Example
{
    /// <summary>
    /// BulkJobExample.exe [--port N] [--object Account] [--client 42] [--pod eu1] (records.csv | "header" "row" ...)
    /// Does the calling program's part: starts the bulk ingest stand-in on 127.0.0.1 (port 0: a free one) and runs
    /// one upsert job through Job's calls with an HttpClient whose handler sends the pod host's requests to it.
    /// The records are CSV lines (header first, the external-id field veltevik_refid&lt;client&gt;__c among them),
    /// from a file or one per argument; they are sent with CRLF line endings, as the job declares.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string targetObject = "Account", clientNumber = "42", pod = "eu1", sessionId = "example-session";
            var lines = args.ToList();
            for (int i = 0; i + 1 < lines.Count;)
            {
                if (lines[i] == "--port") port = int.Parse(lines[i + 1]);
                else if (lines[i] == "--object") targetObject = lines[i + 1];
                else if (lines[i] == "--client") clientNumber = lines[i + 1];
                else if (lines[i] == "--pod") pod = lines[i + 1];
                else { i++; continue; }
                lines.RemoveRange(i, 2);
            }
            if (lines.Count == 1 && File.Exists(lines[0])) lines = File.ReadAllLines(lines[0]).Where(l => l != "").ToList();
            if (lines.Count < 2)
            {
                Console.Error.WriteLine("usage: BulkJobExample.exe [--port N] [--object Account] [--client 42] [--pod eu1] (records.csv | \"header\" \"row\" ...)");
                return 2;
            }

            using (var standIn = new BulkIngestServer("127.0.0.1", port, sessionId))
            using (var client = new HttpClient(new PodRedirectHandler(pod, standIn.BaseUri)))
            {
                Console.WriteLine("Bulk ingest stand-in on " + standIn.BaseUri + " for pod " + pod);
                var job = new Job();
                job.CreateUpsertJob(targetObject, clientNumber, pod, sessionId, client).Wait();
                Console.WriteLine("CreateUpsertJob: job " + job.id + " (" + job.Object + ", " + job.operation + " by " + job.externalIdFieldName + ")");
                job.UploadJobData(string.Join("\r\n", lines) + "\r\n", sessionId, pod, client).Wait();
                Console.WriteLine("UploadJobData: " + (lines.Count - 1) + " records");
                job.CloseJob(sessionId, pod, client).Wait();
                Console.WriteLine("CloseJob: " + job.state);

                Job result = job.GetJobResult(sessionId, pod, client).Result;
                while (!result.IsDone)
                {
                    Thread.Sleep(200);
                    result = job.GetJobResult(sessionId, pod, client).Result;
                }
                Console.WriteLine("GetJobResult: " + result.state + ", " + result.numberRecordsProcessed + " processed, "
                    + result.numberRecordsFailed + " failed" + (result.errorMessage != null ? ": " + result.errorMessage : ""));
                Console.WriteLine("Successful results:");
                Console.Write(job.GetSucessfullRecordResults(sessionId, pod, client).Result);
                Console.WriteLine("Failed results:");
                Console.Write(job.GetFailedRecordResults(sessionId, pod, client).Result);
                Console.WriteLine("Unprocessed records:");
                Console.Write(job.GetUnprocessedRecordResults(sessionId, pod, client).Result);
                return result.state == "JobComplete" ? 0 : 1;
            }
        }
    }
}
