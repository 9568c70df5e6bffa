using System;
using System.Collections.Generic;
using Hik.Communication.ScsServices.Communication.Messages;
using Hik.Communication.ScsServices.Service;
using VELTEVIK.Types;

namespace VELTEVIK.ClientServer.Interfaces
{
    /// <summary>
    /// This interface must be implemented by all rich clients that want to use Hik.Communication.ScsServices.
    /// </summary>
    [ScsService(Version = "2.0")]
    public interface IVeltevikClient
    {
        /// <summary>
        /// Notifies an exception occured during a method call.
        /// Due to .NET remoting technology, server can not send Exceptions directly to the client. 
        /// So, all exceptions thrown by client code and library code is wrapped by a ScsRemoteException. 
        /// </summary>
        /// <param name="Error">Error data</param>
        void OnError(ScsRemoteException Error);

        /// <summary>
        /// Pushes a single message to this client; the server-side sender is not shown, so no
        /// ordering with the list callbacks is implied.
        /// </summary>
        void OnMessage(VeltevikMessage Message);

        /// <summary>
        /// Delivers a batch of process messages in one call.
        /// </summary>
        void OnProcessMessages(List<VeltevikMessage> Messages);

        void OnServiceMessages(List<VeltevikMessage> Messages);

        /// <summary>
        /// Receives status snapshots for processes as a list, so one callback can cover several
        /// processes.
        /// </summary>
        void OnProcessStates(List<VeltevikProcessStatus> States);

        /// <summary>
        /// Same as the process states, but for data services.
        /// </summary>
        void OnServiceStates(List<VeltevikDataServiceStatus> States);

    }
}
