// Stand-in for the Hik SCS remote-call library (not served on NuGet): end points, states and the TCP channel
// that carries binary-serialized messages (4-byte length, then the BinaryFormatter bytes).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Hik.Communication.Scs.Communication.EndPoints;
using Hik.Communication.Scs.Communication.EndPoints.Tcp;
using Hik.Communication.ScsServices.Communication.Messages;

namespace Hik.Communication.Scs.Communication
{
    public enum CommunicationStates { Connected, Disconnected }

    [Serializable]
    public class CommunicationException : Exception
    {
        public CommunicationException(string message) : base(message) { }
        protected CommunicationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

namespace Hik.Communication.Scs.Communication.EndPoints
{
    public abstract class ScsEndPoint { }
}

namespace Hik.Communication.Scs.Communication.EndPoints.Tcp
{
    public class ScsTcpEndPoint : ScsEndPoint
    {
        /// <summary>IP address or host name; null on a server means every local address.</summary>
        public string IpAddress { get; set; }
        public int TcpPort { get; set; }

        public ScsTcpEndPoint(int tcpPort) { TcpPort = tcpPort; }
        public ScsTcpEndPoint(string ipAddress, int port) { IpAddress = ipAddress; TcpPort = port; }

        internal IPAddress ResolveAddress()
        {
            IPAddress address;
            if (string.IsNullOrEmpty(IpAddress)) return IPAddress.Any;
            return IPAddress.TryParse(IpAddress, out address) ? address : Dns.GetHostAddresses(IpAddress)[0];
        }

        public override string ToString() { return "tcp://" + IpAddress + ":" + TcpPort; }
    }
}

namespace Hik.Communication.Scs.Communication.Channels
{
    public interface ICommunicationChannel
    {
        event EventHandler<ScsMessage> MessageReceived;
        event EventHandler Disconnected;
        ScsEndPoint RemoteEndPoint { get; }
        CommunicationStates CommunicationState { get; }
        void Start();
        void SendMessage(ScsMessage message);
        void Disconnect();
    }
}

namespace Hik.Communication.Scs.Communication.Channels.Tcp
{
    public class TcpCommunicationChannel : ICommunicationChannel
    {
        private readonly Socket _socket;
        private readonly NetworkStream _stream;
        private readonly object _sendLock = new object();
        private int _disconnected;

        public event EventHandler<ScsMessage> MessageReceived;
        public event EventHandler Disconnected;
        public ScsEndPoint RemoteEndPoint { get; private set; }
        public CommunicationStates CommunicationState
        {
            get { return _disconnected == 0 ? CommunicationStates.Connected : CommunicationStates.Disconnected; }
        }

        public TcpCommunicationChannel(Socket socket)
        {
            _socket = socket;
            _socket.NoDelay = true;
            _stream = new NetworkStream(socket, true);
            var remote = (IPEndPoint)socket.RemoteEndPoint;
            RemoteEndPoint = new ScsTcpEndPoint(remote.Address.ToString(), remote.Port);
        }

        /// <summary>Connects to a server; an unreachable or refusing end point throws TimeoutException.</summary>
        public static TcpCommunicationChannel Connect(ScsTcpEndPoint endPoint, int timeout)
        {
            var address = endPoint.ResolveAddress();
            var socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                var result = socket.BeginConnect(address, endPoint.TcpPort, null, null);
                if (!result.AsyncWaitHandle.WaitOne(timeout))
                    throw new TimeoutException("The server " + endPoint + " did not answer within " + timeout + " ms.");
                socket.EndConnect(result);
                return new TcpCommunicationChannel(socket);
            }
            catch (SocketException e)
            {
                socket.Close();
                throw new TimeoutException("The server " + endPoint + " can not be reached: " + e.Message, e);
            }
            catch
            {
                socket.Close();
                throw;
            }
        }

        public void Start()
        {
            new Thread(ReadLoop) { IsBackground = true, Name = "SCS " + RemoteEndPoint }.Start();
        }

        private void ReadLoop()
        {
            try
            {
                var reader = new BinaryReader(_stream);
                while (true)
                {
                    int length = reader.ReadInt32();
                    byte[] bytes = reader.ReadBytes(length);
                    if (bytes.Length < length) break;
                    var message = (ScsMessage)NewFormatter().Deserialize(new MemoryStream(bytes));
                    var handler = MessageReceived;
                    if (handler != null) handler(this, message);
                }
            }
            catch (Exception e)
            {
                if (_disconnected == 0 && !(e is EndOfStreamException) && !(e is IOException) && !(e is ObjectDisposedException))
                    System.Diagnostics.Trace.WriteLine("SCS: connection " + RemoteEndPoint + " closed: " + e);
            }
            Disconnect();
        }

        public void SendMessage(ScsMessage message)
        {
            var buffer = new MemoryStream();
            buffer.Write(new byte[4], 0, 4);
            NewFormatter().Serialize(buffer, message);
            byte[] bytes = buffer.ToArray();
            BitConverter.GetBytes(bytes.Length - 4).CopyTo(bytes, 0);
            if (_disconnected != 0) throw new CommunicationException("The connection to " + RemoteEndPoint + " is closed.");
            try
            {
                lock (_sendLock) _stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Disconnect();
                throw new CommunicationException("The connection to " + RemoteEndPoint + " is lost: " + e.Message);
            }
        }

        public void Disconnect()
        {
            if (Interlocked.Exchange(ref _disconnected, 1) != 0) return;
            try { _socket.Shutdown(SocketShutdown.Both); } catch { }
            _stream.Close();
            var handler = Disconnected;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private static BinaryFormatter NewFormatter()
        {
            return new BinaryFormatter { Binder = new LoadedAssembliesBinder() };
        }

        /// <summary>Finds types in assemblies already loaded (plug-ins loaded from files too).</summary>
        private class LoadedAssembliesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    if (assembly.FullName == assemblyName)
                    {
                        Type type = assembly.GetType(typeName);
                        if (type != null) return type;
                    }
                return null;
            }
        }
    }
}
