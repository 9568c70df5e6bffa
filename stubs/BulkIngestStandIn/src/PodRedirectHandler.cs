// Stand-in for the name of the CRM's pod host (https://<pod>.<CRM domain>/): a message handler that sends the
// requests for that host to the loopback bulk ingest stand-in (plain HTTP), path and query kept. Requests for other
// hosts go out unchanged.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BulkIngestStandIn
{
    public class PodRedirectHandler : DelegatingHandler
    {
        private readonly string _podHostPrefix;
        private readonly Uri _target;

        public PodRedirectHandler(string UrlPod, Uri target) : base(new HttpClientHandler())
        {
            _podHostPrefix = UrlPod + ".";
            _target = target;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.RequestUri.Host.StartsWith(_podHostPrefix, StringComparison.OrdinalIgnoreCase))
            {
                request.RequestUri = new Uri(_target, request.RequestUri.PathAndQuery);
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
