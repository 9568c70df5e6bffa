/*
 * Receives server callbacks through the IVeltevikClient contract and re-raises each one as a .NET
 * event, so forms subscribe to events instead of implementing the interface. Errors, single
 * messages and message lists pass through unchanged, while state lists are split into one event
 * per entry.
 */
using System.Collections.Generic;

using Hik.Communication.ScsServices.Service;
using VELTEVIK.ClientServer.Interfaces;
using VELTEVIK.Types;
using Hik.Communication.ScsServices.Communication.Messages;

namespace VELTEVIK.Administrator.Classes
{
    public class VeltevikClient : IVeltevikClient
    {
        public event Types.Delegates.VoidDelegate<VeltevikMessage> ServerMessage;
        public event Types.Delegates.VoidDelegate<ScsRemoteException> ServerError;
        public event Types.Delegates.VoidDelegate<List<VeltevikMessage>> ProcessMessages;
        public event Types.Delegates.VoidDelegate<VeltevikProcessStatus> ProcessStatusChanged;
        public event Types.Delegates.VoidDelegate<List<VeltevikMessage>> DataServiceMessages;
        public event Types.Delegates.VoidDelegate<VeltevikDataServiceStatus> DataServiceStatusChanged;

        public void OnError(ScsRemoteException Error)
        {
            // Handlers must be attached before the server calls in, because each event is raised
            // without a null check and raising one with no subscribers throws
            // NullReferenceException.
            ServerError(Error);
        }

        public void OnMessage(VeltevikMessage Message)
        {
            ServerMessage(Message);
        }

        public void OnProcessMessages(List<VeltevikMessage> Messages)
        {
            ProcessMessages(Messages);
        }

        public void OnServiceMessages(List<VeltevikMessage> Messages)
        {
            DataServiceMessages(Messages);
        }

        public void OnProcessStates(List<VeltevikProcessStatus> States)
        {
            // Each status becomes its own event, raised in list order; an empty list raises
            // nothing.
            foreach (VeltevikProcessStatus S in States) ProcessStatusChanged(S);            
        }

        public void OnServiceStates(List<VeltevikDataServiceStatus> States)
        {
            foreach (VeltevikDataServiceStatus S in States) DataServiceStatusChanged(S);
        }
    }
}
