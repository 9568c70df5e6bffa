// Stands in for the licence server of the ERP plug-ins (the vendor's "SolutionServer" that 010's
// LicenseValidation asks through WCF REST: GET /License/validateLicense?solutionID=…&customerID=…).
// It runs on loopback and always refuses: every request is answered "invalid" with an error text.
using System;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

namespace LicenceServerStandIn
{
    public sealed class LicenceServer : IDisposable
    {
        private const string DataContractNamespace = "http://schemas.datacontract.org/2004/07/VelbeRo.LicenceServer";
        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        /// <summary>Listens on http://host:port/ (the address the GarviTraSysProperties row SolutionServer names).</summary>
        public LicenceServer(string host, int port)
        {
            Address = $"http://{host}:{port}/";
            _listener.Prefixes.Add(Address);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public string Address { get; }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                Answer(context);
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            if (request.HttpMethod == "GET" && request.Url.AbsolutePath.EndsWith("/License/validateLicense", StringComparison.OrdinalIgnoreCase))
            {
                var description = $"The licence server refuses solution '{request.QueryString["solutionID"]}' for customer '{request.QueryString["customerID"]}'.";
                body = $"<ValidationResult xmlns=\"{DataContractNamespace}\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">"
                       + $"<errors><Error><Description>{SecurityElement.Escape(description)}</Description></Error></errors>"
                       + "<validateResult>invalid</validateResult></ValidationResult>";
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/xml; charset=utf-8";
                Console.WriteLine("refused: " + request.Url.PathAndQuery);
            }
            else
            {
                body = string.Empty;
                context.Response.StatusCode = 404;
            }

            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }

        /// <summary>LicenceServerStandIn.exe [--host 127.0.0.1] [--port 8087]</summary>
        public static void Main(string[] args)
        {
            var host = "127.0.0.1";
            var port = 8087;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--host") host = args[i + 1];
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
            }

            using (var server = new LicenceServer(host, port))
            {
                Console.WriteLine("Licence server stand-in (always refuses) on " + server.Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
