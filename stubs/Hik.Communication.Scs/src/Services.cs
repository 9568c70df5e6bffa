// Stand-in for the Hik SCS remote-call library (not served on NuGet): the service client and the service
// application (server) that carry calls on a service interface over TCP, with calls back into the client.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Hik.Collections;
using Hik.Communication.Scs.Client;
using Hik.Communication.Scs.Communication;
using Hik.Communication.Scs.Communication.Channels.Tcp;
using Hik.Communication.Scs.Communication.EndPoints;
using Hik.Communication.Scs.Communication.EndPoints.Tcp;
using Hik.Communication.Scs.Communication.Messengers;
using Hik.Communication.ScsServices.Client.Implementations;
using Hik.Communication.ScsServices.Communication;
using Hik.Communication.ScsServices.Communication.Messages;
using Hik.Communication.ScsServices.Service;

namespace Hik.Communication.Scs.Client
{
    public interface IConnectableClient
    {
        event EventHandler Connected;
        event EventHandler Disconnected;
        /// <summary>Milliseconds to wait for the server in Connect.</summary>
        int ConnectTimeout { get; set; }
        CommunicationStates CommunicationState { get; }
        void Connect();
        void Disconnect();
    }
}

namespace Hik.Communication.ScsServices.Client
{
    public interface IScsServiceClient<out T> : IConnectableClient where T : class
    {
        T ServiceProxy { get; }
        /// <summary>Milliseconds to wait for the answer of a call.</summary>
        int Timeout { get; set; }
    }

    public static class ScsServiceClientBuilder
    {
        /// <param name="clientObject">receives the calls that the server makes to this client; may be null</param>
        public static IScsServiceClient<T> CreateClient<T>(ScsEndPoint endpoint, object clientObject = null) where T : class
        {
            // Only a TCP endpoint works in this stub: the endpoint is cast to ScsTcpEndPoint, so
            // an endpoint of any other type throws InvalidCastException. The SCS library's builder
            // instead creates the client from whatever endpoint it is given.
            return new ScsServiceClient<T>((ScsTcpEndPoint)endpoint, clientObject);
        }
    }
}

namespace Hik.Communication.ScsServices.Client.Implementations
{
    public class ScsServiceClient<T> : IScsServiceClient<T> where T : class
    {
        private readonly ScsTcpEndPoint _endPoint;
        private readonly object _clientObject;
        private RequestReplyMessenger _messenger;

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public int ConnectTimeout { get; set; }
        public int Timeout { get; set; }
        public T ServiceProxy { get; private set; }

        public CommunicationStates CommunicationState
        {
            get { return _messenger == null ? CommunicationStates.Disconnected : _messenger.Channel.CommunicationState; }
        }

        public ScsServiceClient(ScsTcpEndPoint endPoint, object clientObject)
        {
            _endPoint = endPoint;
            _clientObject = clientObject;
            ConnectTimeout = 15000;
            Timeout = 60000;
            ServiceProxy = (T)new RemoteInvokeProxy<T>(() => _messenger, () => Timeout).GetTransparentProxy();
        }

        public void Connect()
        {
            if (CommunicationState == CommunicationStates.Connected) return;
            var channel = TcpCommunicationChannel.Connect(_endPoint, ConnectTimeout);
            var messenger = new RequestReplyMessenger(channel);
            messenger.RequestReceived += (s, m) => RemoteInvoker.InvokeAndReply(messenger, (ScsRemoteInvokeMessage)m, _clientObject);
            channel.Disconnected += (s, e) => { if (Disconnected != null) Disconnected(this, EventArgs.Empty); };
            _messenger = messenger;
            channel.Start();
            if (Connected != null) Connected(this, EventArgs.Empty);
        }

        public void Disconnect()
        {
            if (_messenger != null) _messenger.Channel.Disconnect();
        }
    }
}

namespace Hik.Communication.ScsServices.Service
{
    /// <summary>Marks a service interface.</summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class ScsServiceAttribute : Attribute
    {
        public string Version { get; set; }
    }

    /// <summary>A client as the server sees it.</summary>
    public interface IScsServiceClient
    {
        event EventHandler Disconnected;
        long ClientId { get; }
        ScsEndPoint RemoteEndPoint { get; }
        CommunicationStates CommunicationState { get; }
        void Disconnect();
        /// <summary>A proxy that calls the client object given to the client's CreateClient.</summary>
        T GetClientProxy<T>() where T : class;
    }

    public class ServiceClientEventArgs : EventArgs
    {
        public IScsServiceClient Client { get; private set; }
        public ServiceClientEventArgs(IScsServiceClient client) { Client = client; }
    }

    public interface IScsServiceApplication
    {
        event EventHandler<ServiceClientEventArgs> ClientConnected;
        event EventHandler<ServiceClientEventArgs> ClientDisconnected;
        void Start();
        void Stop();
        void AddService<TServiceInterface, TServiceClass>(TServiceClass service)
            where TServiceClass : ScsService, TServiceInterface where TServiceInterface : class;
    }

    /// <summary>Base class of a service object; CurrentClient is the client whose call runs on this thread.</summary>
    public abstract class ScsService
    {
        [ThreadStatic] private static IScsServiceClient _currentClient;

        protected internal IScsServiceClient CurrentClient
        {
            // Read outside a service call, this gives null in this stub. The SCS library instead
            // throws, because CurrentClient may only be read on the thread that runs the service
            // method.
            get { return _currentClient; }
            internal set { _currentClient = value; }
        }
    }

    public static class ScsServiceBuilder
    {
        public static IScsServiceApplication CreateService(ScsEndPoint endPoint)
        {
            // As with the client builder, this stub casts to ScsTcpEndPoint, so only TCP endpoints
            // work. The SCS library builds the server from any endpoint type.
            return new ScsServiceApplication((ScsTcpEndPoint)endPoint);
        }
    }

    internal class ScsServiceApplication : IScsServiceApplication
    {
        private readonly ScsTcpEndPoint _endPoint;
        private readonly Dictionary<string, ScsService> _services = new Dictionary<string, ScsService>();
        private readonly ThreadSafeSortedList<long, ServerSideClient> _clients = new ThreadSafeSortedList<long, ServerSideClient>();
        private TcpListener _listener;
        private long _lastClientId;

        public event EventHandler<ServiceClientEventArgs> ClientConnected;
        public event EventHandler<ServiceClientEventArgs> ClientDisconnected;

        public ScsServiceApplication(ScsTcpEndPoint endPoint) { _endPoint = endPoint; }

        public void AddService<TServiceInterface, TServiceClass>(TServiceClass service)
            where TServiceClass : ScsService, TServiceInterface where TServiceInterface : class
        {
            // In this stub, a second service added under the same interface name silently replaces
            // the first. The SCS library throws instead, saying the service was already added.
            lock (_services) _services[typeof(TServiceInterface).Name] = service;
        }

        public void Start()
        {
            _listener = new TcpListener(_endPoint.ResolveAddress(), _endPoint.TcpPort);
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "SCS listener " + _endPoint }.Start(_listener);
        }

        public void Stop()
        {
            if (_listener != null) _listener.Stop();
            _listener = null;
            foreach (var client in _clients.GetAllItems()) client.Disconnect();
        }

        private void AcceptLoop(object listener)
        {
            while (true)
            {
                Socket socket;
                try { socket = ((TcpListener)listener).AcceptSocket(); }
                catch (Exception) { return; } // stopped
                var client = new ServerSideClient(Interlocked.Increment(ref _lastClientId), new TcpCommunicationChannel(socket));
                client.Messenger.RequestReceived += (s, m) => OnRequest(client, (ScsRemoteInvokeMessage)m);
                client.Disconnected += (s, e) =>
                {
                    _clients.Remove(client.ClientId);
                    if (ClientDisconnected != null) ClientDisconnected(this, new ServiceClientEventArgs(client));
                };
                _clients[client.ClientId] = client;
                if (ClientConnected != null) ClientConnected(this, new ServiceClientEventArgs(client));
                client.Messenger.Channel.Start();
            }
        }

        private void OnRequest(ServerSideClient client, ScsRemoteInvokeMessage request)
        {
            ScsService service;
            lock (_services) _services.TryGetValue(request.ServiceClassName, out service);
            if (service != null) service.CurrentClient = client;
            try { RemoteInvoker.InvokeAndReply(client.Messenger, request, service); }
            finally { if (service != null) service.CurrentClient = null; }
        }
    }

    internal class ServerSideClient : IScsServiceClient
    {
        public RequestReplyMessenger Messenger { get; private set; }
        public long ClientId { get; private set; }
        public ScsEndPoint RemoteEndPoint { get { return Messenger.Channel.RemoteEndPoint; } }
        public CommunicationStates CommunicationState { get { return Messenger.Channel.CommunicationState; } }
        public event EventHandler Disconnected;

        public ServerSideClient(long clientId, TcpCommunicationChannel channel)
        {
            ClientId = clientId;
            Messenger = new RequestReplyMessenger(channel);
            channel.Disconnected += (s, e) => { if (Disconnected != null) Disconnected(this, EventArgs.Empty); };
        }

        public void Disconnect() { Messenger.Channel.Disconnect(); }

        public T GetClientProxy<T>() where T : class
        {
            return (T)new RemoteInvokeProxy<T>(() => Messenger, () => 60000).GetTransparentProxy();
        }
    }
}
