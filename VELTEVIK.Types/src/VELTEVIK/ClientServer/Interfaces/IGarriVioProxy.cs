using System;
using Hik.Communication.ScsServices.Service;

namespace VELTEVIK.ClientServer.Interfaces
{
    /// <summary>
    /// This interface defines some methods to manage the server.
    /// It must be implemented by server application that wants to use Hik.Communication.ScsServices as a server.
    /// </summary>
    [ScsService(Version = "1.0")]
    public interface IGarriVioProxy
    {
        /// <summary>
        /// Register a remote server to ScsServiceApplication. All calls are redirected
        /// to the registered remote server.
        /// </summary>
        /// <param name="Port">Server port</param>
        /// <param name="IpAddress">Server IP address</param>
        void RegisterRemoteServer(int Port, string IpAddress = "127.0.0.1");

        /// <summary>
        /// Unregisters registered remote server. 
        /// </summary>
        void UnregisterRemoteServer();

        /// <summary>
        /// Registers a local object to provide requested services.
        /// Service methods that are called locally do not pass through network,
        /// but we use strong-typed server class that implements IGarriVio. 
        /// This local server is not necessary if we do not call server methods locally.
        /// </summary>
        /// <param name="server">Local service implementation</param>
        void RegisterLocalServer(IGarriVio server);

        /// <summary>
        /// Unregisters registered local object.
        /// </summary>
        void UnregisterLocalServer();

        /// <summary>
        /// Cancels all processes that are running
        /// </summary>
        void Cancel();
    }
}
