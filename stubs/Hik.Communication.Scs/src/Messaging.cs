// Stand-in for the Hik SCS remote-call library (not served on NuGet): the messages of a remote call, the messenger
// that pairs replies with requests by message id, and the proxy / invoker of remote method calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Threading;
using Hik.Communication.Scs.Communication;
using Hik.Communication.Scs.Communication.Channels;
using Hik.Communication.ScsServices.Communication.Messages;

namespace Hik.Communication.ScsServices.Communication.Messages
{
    /// <summary>An exception thrown by the remote side of a call.</summary>
    [Serializable]
    public class ScsRemoteException : Exception
    {
        public ScsRemoteException(string message, Exception innerException) : base(message, innerException) { }
        protected ScsRemoteException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ScsMessage
    {
        /// <summary>
        /// Ids here are longs: the messenger's counter numbers a message only when
        /// SendMessageAndWaitForResponse sends it, and a request's RepliedMessageId is 0. In the
        /// SCS library both ids are strings: each message gets a new GUID text when it is built,
        /// and a request's RepliedMessageId is null.
        /// </summary>
        public long MessageId { get; set; }
        /// <summary>The id of the request that this message answers; 0 for a request.</summary>
        public long RepliedMessageId { get; set; }
    }

    [Serializable]
    public class ScsRemoteInvokeMessage : ScsMessage
    {
        public string ServiceClassName { get; set; }
        public string MethodName { get; set; }
        public string[] ParameterTypes { get; set; }
        public object[] Parameters { get; set; }
    }

    [Serializable]
    public class ScsRemoteInvokeReturnMessage : ScsMessage
    {
        public object ReturnValue { get; set; }
        public ScsRemoteException RemoteException { get; set; }
    }
}

namespace Hik.Communication.Scs.Communication.Messengers
{
    /// <summary>Sends requests and waits for their replies; runs each incoming request on a pool thread,
    /// so that the connection keeps reading while a call is running.</summary>
    public class RequestReplyMessenger
    {
        private readonly Dictionary<long, WaitingCall> _waiting = new Dictionary<long, WaitingCall>();
        private long _lastId;

        public ICommunicationChannel Channel { get; private set; }
        public event EventHandler<ScsMessage> RequestReceived;

        public RequestReplyMessenger(ICommunicationChannel channel)
        {
            Channel = channel;
            channel.MessageReceived += OnMessageReceived;
            channel.Disconnected += (s, e) => { lock (_waiting) foreach (var call in _waiting.Values) call.Done.Set(); };
        }

        public void SendMessage(ScsMessage message) { Channel.SendMessage(message); }

        public ScsMessage SendMessageAndWaitForResponse(ScsMessage message, int timeout)
        {
            var call = new WaitingCall();
            message.MessageId = Interlocked.Increment(ref _lastId);
            lock (_waiting) _waiting[message.MessageId] = call;
            try
            {
                Channel.SendMessage(message);
                if (!call.Done.WaitOne(timeout))
                    throw new TimeoutException("The remote side did not answer within " + timeout + " ms.");
                if (call.Reply == null)
                    throw new CommunicationException("The connection was closed before the remote side answered.");
                return call.Reply;
            }
            finally
            {
                lock (_waiting) _waiting.Remove(message.MessageId);
            }
        }

        private void OnMessageReceived(object sender, ScsMessage message)
        {
            if (message.RepliedMessageId != 0)
            {
                WaitingCall call;
                lock (_waiting) _waiting.TryGetValue(message.RepliedMessageId, out call);
                if (call != null) { call.Reply = message; call.Done.Set(); }
                return;
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var handler = RequestReceived;
                if (handler != null) handler(this, message);
            });
        }

        private class WaitingCall
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public volatile ScsMessage Reply;
        }
    }
}

namespace Hik.Communication.ScsServices.Communication
{
    using Hik.Communication.Scs.Communication.Messengers;

    /// <summary>Turns calls on the interface T into remote invoke messages.</summary>
    public class RemoteInvokeProxy<T> : RealProxy where T : class
    {
        private readonly Func<RequestReplyMessenger> _messenger;
        private readonly Func<int> _timeout;

        public RemoteInvokeProxy(Func<RequestReplyMessenger> messenger, Func<int> timeout) : base(typeof(T))
        {
            _messenger = messenger;
            _timeout = timeout;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            try
            {
                var method = (MethodInfo)call.MethodBase;
                if (method.DeclaringType == typeof(object))
                    return new ReturnMessage(method.Invoke(this, call.Args), null, 0, call.LogicalCallContext, call);
                var messenger = _messenger();
                if (messenger == null || messenger.Channel.CommunicationState != CommunicationStates.Connected)
                    throw new CommunicationException("The client is not connected.");
                var request = new ScsRemoteInvokeMessage
                {
                    ServiceClassName = typeof(T).Name,
                    MethodName = method.Name,
                    ParameterTypes = method.GetParameters().Select(p => p.ParameterType.FullName).ToArray(),
                    Parameters = call.Args
                };
                var reply = (ScsRemoteInvokeReturnMessage)messenger.SendMessageAndWaitForResponse(request, _timeout());
                if (reply.RemoteException != null)
                    return new ReturnMessage(reply.RemoteException, call);
                return new ReturnMessage(reply.ReturnValue, null, 0, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e, call);
            }
        }
    }

    /// <summary>Runs a remote invoke message on a local object and sends back the result.</summary>
    public static class RemoteInvoker
    {
        public static void InvokeAndReply(RequestReplyMessenger messenger, ScsRemoteInvokeMessage request, object target)
        {
            var reply = new ScsRemoteInvokeReturnMessage { RepliedMessageId = request.MessageId };
            try
            {
                if (target == null)
                    throw new InvalidOperationException("There is no object here to receive " + request.MethodName + ".");
                MethodInfo method = FindMethod(target.GetType(), request);
                if (method == null)
                    throw new MissingMethodException(target.GetType().FullName, request.MethodName);
                reply.ReturnValue = method.Invoke(target, request.Parameters);
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                reply.RemoteException = error as ScsRemoteException ?? new ScsRemoteException(error.Message, error);
            }
            try
            {
                messenger.SendMessage(reply);
            }
            catch (SerializationException e)
            {
                // The result or the exception can not cross the wire: send its text only.
                string text = reply.RemoteException != null ? reply.RemoteException.InnerException + "" : e.Message;
                messenger.SendMessage(new ScsRemoteInvokeReturnMessage
                {
                    RepliedMessageId = request.MessageId,
                    RemoteException = new ScsRemoteException(reply.RemoteException != null ? reply.RemoteException.Message : text,
                        new Exception(text))
                });
            }
            catch (CommunicationException)
            {
                // The caller is gone; nobody waits for this reply.
            }
        }

        private static MethodInfo FindMethod(Type type, ScsRemoteInvokeMessage request)
        {
            foreach (Type t in type.GetInterfaces().Concat(new[] { type }))
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public))
                    if (method.Name == request.MethodName && method.GetParameters().Select(p => p.ParameterType.FullName)
                            .SequenceEqual(request.ParameterTypes ?? new string[0]))
                        return method;
            return null;
        }
    }
}
