/*
 * Exercises the service-call layer over a loopback TCP endpoint. Each test starts a server hosting
 * a Calc instance on a port that was free a moment earlier, then connects a client proxy for
 * ICalc. The tests check three cases: a server method that calls back into the client while the
 * client's call is still waiting, a service exception carried back to the caller, and a connect to
 * a port where nothing listens. Each test stops its client before its server.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Hik.Communication.Scs.Communication.EndPoints.Tcp;
using Hik.Communication.ScsServices.Client;
using Hik.Communication.ScsServices.Communication.Messages;
using Hik.Communication.ScsServices.Service;
using Xunit;

namespace Hik.Communication.Scs.Tests
{
    public interface ICalc { int Add(int a, int b); void Fail(string text); }
    public interface ICallback { string Tell(string text); }

    public class Calc : ScsService, ICalc
    {
        /// <summary>
        /// Add(2, 3) gives 50: the sum 5 is sent to the client's Tell as "5", Callback appends "0"
        /// to make "50", and int.Parse turns that into 50. It depends on the client having supplied
        /// a callback object.
        /// </summary>
        public int Add(int a, int b)
        {
            // Calls back into the client while the client's own call is pending.
            return int.Parse(CurrentClient.GetClientProxy<ICallback>().Tell((a + b).ToString()));
        }
        /// <summary>
        /// The first test shows the caller receives this ArgumentException wrapped, with its
        /// message unchanged.
        /// </summary>
        public void Fail(string text) { throw new ArgumentException(text); }
    }

    /// <summary>
    /// Appending "0" makes the callback's effect visible in the number Add returns.
    /// </summary>
    public class Callback : ICallback { public string Tell(string text) { return text + "0"; } }

    public class RemoteCallTests
    {
        /// <summary>
        /// Binding to port 0 lets the operating system choose a free port. The listener is stopped
        /// so the port is released for the server, or left unused so a connect is refused. Another
        /// process could still take the port in between.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static IScsServiceApplication StartServer(int port)
        {
            var server = ScsServiceBuilder.CreateService(new ScsTcpEndPoint("127.0.0.1", port));
            server.AddService<ICalc, Calc>(new Calc());
            server.Start();
            return server;
        }

        [Fact]
        public void CallTravelsToServerAndServerCallsBackWhileCallIsPending()
        {
            int port = FreePort();
            var server = StartServer(port);
            // GetClientProxy<ICallback> on the server reaches this Callback object; the second
            // test's client passes none.
            var client = ScsServiceClientBuilder.CreateClient<ICalc>(new ScsTcpEndPoint("127.0.0.1", port), new Callback());
            client.Connect();
            Assert.Equal(50, client.ServiceProxy.Add(2, 3));
            client.Disconnect();
            server.Stop();
        }

        [Fact]
        public void ServiceExceptionArrivesAsScsRemoteException()
        {
            int port = FreePort();
            var server = StartServer(port);
            var client = ScsServiceClientBuilder.CreateClient<ICalc>(new ScsTcpEndPoint("127.0.0.1", port));
            client.Connect();
            var e = Assert.Throws<ScsRemoteException>(() => client.ServiceProxy.Fail("bad value"));
            Assert.Equal("bad value", e.Message);
            Assert.IsType<ArgumentException>(e.InnerException);
            client.Disconnect();
            server.Stop();
        }

        [Fact]
        public void ConnectToRefusedPortThrowsTimeoutException()
        {
            var client = ScsServiceClientBuilder.CreateClient<ICalc>(new ScsTcpEndPoint("127.0.0.1", FreePort()));
            // Nothing listens on this port, and the test expects Connect to report the refusal as
            // TimeoutException.
            Assert.Throws<TimeoutException>(() => client.Connect());
        }
    }
}
