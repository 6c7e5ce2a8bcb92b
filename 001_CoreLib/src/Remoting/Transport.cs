using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Remoting
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
    }

    public static class Globals
    {
        /// <summary>How long a remote call waits for its answer.</summary>
        public static TimeSpan Timeout = TimeSpan.FromSeconds(30);
    }

    /// <summary>Names an API and its version; a client and a server talk only when both match.</summary>
    public class APIInfo
    {
        public APIInfo(string name, int majorVersion, int minorVersion)
        {
            Name = name;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        public string Name { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }

        public bool IsCompatibleWith(APIInfo other)
        {
            return other != null && other.Name == Name && other.MajorVersion == MajorVersion;
        }

        public override string ToString() => Name + " " + MajorVersion + "." + MinorVersion;
    }

    /// <summary>A client connected to a server transport.</summary>
    public class ClientInfo
    {
        public int ID { get; set; }
        public string EndPoint { get; set; }
    }

    public enum MessageKind
    {
        Hello,
        Call,
        Result,
        Error,
        Subscribe,
        Unsubscribe,
        Event,
    }

    /// <summary>One frame on the wire.</summary>
    public class Message
    {
        public MessageKind Kind { get; set; }
        /// <summary>Pairs a call with its answer.</summary>
        public long ID { get; set; }
        /// <summary>The ContractID of the served object.</summary>
        public string Target { get; set; }
        public string Member { get; set; }
        public JToken[] Args { get; set; }
        public JToken Result { get; set; }
        public string Error { get; set; }
        public string ErrorType { get; set; }
        public APIInfo API { get; set; }
    }

    public delegate void ClientEventHandler(ClientInfo client);
    public delegate void MessageReceivedHandler(ClientInfo client, Message message);
    public delegate void ContextExceptionHandler(object sender, Exception exception);
    public delegate void ConnectionChangedHandler(IClientTransport transport, ConnectionState state);

    public interface IServerTransport : IDisposable
    {
        event ContextExceptionHandler ContextExceptionEvent;
        event MessageReceivedHandler MessageReceivedEvent;
        event ClientEventHandler ClientConnectionStartedEvent;
        event ClientEventHandler ClientConnectedEvent;
        event ClientEventHandler ClientDisconnectedEvent;

        void RegisterService(RemotableService service);
        void UnregisterService(RemotableService service, string contractID);
        void StopListeningForClients();
    }

    public interface IClientTransport : IDisposable
    {
        bool IsConnected { get; }
        ConnectionState CurrentState { get; }
        event ConnectionChangedHandler ConnectionChangedEvent;

        string GetAddress();
        Task<JToken> CallAsync(string target, string member, JToken[] args);
        void Subscribe(Remotable proxy, string member);
        void Unsubscribe(Remotable proxy, string member);
    }

    /// <summary>A call that failed on the other side.</summary>
    public class RemoteCallException : Exception
    {
        public RemoteCallException(string message, string remoteType, Exception inner = null) : base(message, inner)
        {
            RemoteType = remoteType;
        }

        /// <summary>Full name of the exception type thrown on the other side.</summary>
        public string RemoteType { get; }

        public bool IsCausedBy<T>() where T : Exception
        {
            return RemoteType == typeof(T).FullName || InnerException is T;
        }
    }

    /// <summary>A call named an object that the server does not serve.</summary>
    public class ServiceNotFoundException : Exception
    {
        public ServiceNotFoundException(string message) : base(message) { }
    }

    /// <summary>A client and a server whose APIs do not match.</summary>
    public class IncompatibleApiException : Exception
    {
        public IncompatibleApiException(string message) : base(message) { }
    }
}
