using System;
using System.Net.Http;
using System.Threading.Tasks;
using BulkIngestStandIn;
using VELTEVIK.Connection.SfBulkApi;
using Xunit;

namespace VELTEVIK.Connection.Tests
{
    /// <summary>Job's calls against the bulk ingest stand-in on a free loopback port, the pod host sent there.</summary>
    public class JobTests : IDisposable
    {
        private const string Pod = "test1", Session = "test-session";
        private readonly BulkIngestServer _standIn = new BulkIngestServer("127.0.0.1", 0, Session);
        private readonly HttpClient _client;

        public JobTests()
        {
            _client = new HttpClient(new PodRedirectHandler(Pod, _standIn.BaseUri));
        }

        public void Dispose()
        {
            _client.Dispose();
            _standIn.Dispose();
        }

        [Fact]
        public async Task UpsertJobRunsThroughItsCalls()
        {
            var job = new Job();
            Assert.True(await job.CreateUpsertJob("Account", "42", Pod, Session, _client));
            Assert.Equal("services/data/v42.0/jobs/ingest/" + job.id + "/batches", job.contentUrl);
            // Three data rows: two with external id K-1, and one with a blank id that is expected
            // to fail.
            Assert.True(await job.UploadJobData("veltevik_refid42__c,Name\r\nK-1,Nordlys\r\n,Ukjent\r\nK-1,Nordlys AS\r\n", Session, Pod, _client));
            Assert.True(await job.CloseJob(Session, Pod, _client));
            Assert.Equal("UploadComplete", job.state);
            Assert.NotNull(job.id);

            Job result = await job.GetJobResult(Session, Pod, _client);
            // Polls up to 100 times, 100 ms apart, so it gives the job about ten seconds to reach
            // a terminal state.
            for (int i = 0; !result.IsDone && i < 100; i++)
            {
                await Task.Delay(100);
                result = await job.GetJobResult(Session, Pod, _client);
            }
            Assert.Equal("JobComplete", result.state);
            Assert.Equal(3, result.numberRecordsProcessed);
            Assert.Equal(1, result.numberRecordsFailed);
            // createdDate is converted to UTC before comparing, so the check holds whatever kind
            // the parsed date has.
            Assert.True(DateTime.UtcNow - result.createdDate.ToUniversalTime() < TimeSpan.FromMinutes(5));

            // the second K-1 row updates the record that the first one created
            string[] successful = (await job.GetSucessfullRecordResults(Session, Pod, _client)).Split('\n');
            Assert.Equal("\"sf__Id\",\"sf__Created\",\"veltevik_refid42__c\",\"Name\"", successful[0]);
            Assert.EndsWith("\",\"true\",\"K-1\",\"Nordlys\"", successful[1]);
            // The first field of both rows is the same quoted record Id.
            Assert.Equal(successful[1].Split(',')[0] + ",\"false\",\"K-1\",\"Nordlys AS\"", successful[2]);
            Assert.Contains("\"MISSING_ARGUMENT:veltevik_refid42__c not specified:--\",\"\",\"Ukjent\"", await job.GetFailedRecordResults(Session, Pod, _client));
            // Every row was processed, so this result set holds only the header line.
            Assert.Equal("\"veltevik_refid42__c\",\"Name\"\n", await job.GetUnprocessedRecordResults(Session, Pod, _client));
        }

        [Fact]
        public async Task RefusedRequestThrows()
        {
            var job = new Job();
            // With a refused session the call throws instead of returning false, and no id is set.
            await Assert.ThrowsAsync<HttpRequestException>(() => job.CreateUpsertJob("Account", "42", Pod, "expired-session", _client));
            Assert.Null(job.id);
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData("Open", false)]
        [InlineData("UploadComplete", false)]
        [InlineData("InProgress", false)]
        [InlineData("JobComplete", true)]
        [InlineData("Failed", true)]
        [InlineData("Aborted", true)]
        public void IsDoneOnlyInTerminalStates(string state, bool done)
        {
            // Only JobComplete, Failed and Aborted count as done; null and the in-flight states do
            // not.
            Assert.Equal(done, new Job { state = state }.IsDone);
        }
    }
}
