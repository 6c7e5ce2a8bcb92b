using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Remoting
{
    /// <summary>
    /// The client side of <see cref="BasicTcpServer"/>: sends the calls of its proxies and waits
    /// for their answers, and hands each event that comes back to the proxies subscribed to it.
    /// </summary>
    public class BasicTcpClient : IClientTransport
    {
        readonly string host;
        readonly int port;
        readonly APIInfo api;
        readonly ConcurrentDictionary<long, TaskCompletionSource<Message>> pending = new ConcurrentDictionary<long, TaskCompletionSource<Message>>();
        readonly Dictionary<(string target, string member), List<Remotable>> subscribers = new Dictionary<(string, string), List<Remotable>>();
        Connection connection;
        long nextID;
        ConnectionState state;

        public BasicTcpClient(string host, int port, APIInfo api)
        {
            this.host = host;
            this.port = port;
            this.api = api;
        }

        public event ConnectionChangedHandler ConnectionChangedEvent;

        public ConnectionState CurrentState => state;

        public bool IsConnected => state == ConnectionState.Connected;

        /// <summary>The version the server gave when the connection was made.</summary>
        public string ServerVersion { get; private set; }

        public string GetAddress() => host + ":" + port;

        public async Task ConnectAsync()
        {
            SetState(ConnectionState.Connecting);
            try
            {
                var tcp = new TcpClient();
                await tcp.ConnectAsync(host, port).ConfigureAwait(false);
                var opened = new Connection(tcp);
                await opened.SendAsync(new Message { Kind = MessageKind.Hello, API = api }).ConfigureAwait(false);
                var answer = await opened.ReceiveAsync().ConfigureAwait(false);
                if (answer == null || answer.Kind != MessageKind.Hello)
                {
                    opened.Dispose();
                    throw new IncompatibleApiException(answer?.Error ?? "The server closed the connection.");
                }
                ServerVersion = (string)answer.Result;
                connection = opened;
            }
            catch
            {
                SetState(ConnectionState.Disconnected);
                throw;
            }
            SetState(ConnectionState.Connected);
            _ = ReceiveLoop(connection);
            (string, string)[] subscribed;
            lock (subscribers)
                subscribed = subscribers.Keys.ToArray();
            foreach (var (target, member) in subscribed)
                _ = Send(MessageKind.Subscribe, target, member, null);
        }

        void SetState(ConnectionState newState)
        {
            if (state == newState)
                return;
            state = newState;
            ConnectionChangedEvent?.Invoke(this, newState);
        }

        async Task ReceiveLoop(Connection current)
        {
            try
            {
                Message message;
                while ((message = await current.ReceiveAsync().ConfigureAwait(false)) != null)
                {
                    if (message.Kind == MessageKind.Event)
                        Dispatch(message);
                    else if (pending.TryRemove(message.ID, out var waiting))
                        waiting.TrySetResult(message);
                }
            }
            catch (Exception)
            {
            }
            if (connection != current)
                return;
            connection = null;
            current.Dispose();
            foreach (var id in pending.Keys)
                if (pending.TryRemove(id, out var waiting))
                    waiting.TrySetException(new SocketException((int)SocketError.ConnectionReset));
            SetState(ConnectionState.Disconnected);
        }

        void Dispatch(Message message)
        {
            Remotable[] targets;
            lock (subscribers)
                targets = subscribers.TryGetValue((message.Target, message.Member), out var list) ? list.ToArray() : new Remotable[0];
            foreach (var proxy in targets)
                Task.Run(() => proxy.RaiseRemoteEvent(message.Member, message.Args ?? new JToken[0]));
        }

        public async Task<JToken> CallAsync(string target, string member, JToken[] args)
        {
            var answer = await Send(MessageKind.Call, target, member, args).ConfigureAwait(false);
            return answer.Result;
        }

        async Task<Message> Send(MessageKind kind, string target, string member, JToken[] args)
        {
            var current = connection ?? throw new InvalidOperationException("Not connected to " + GetAddress());
            var message = new Message { Kind = kind, ID = Interlocked.Increment(ref nextID), Target = target, Member = member, Args = args };
            var waiting = new TaskCompletionSource<Message>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[message.ID] = waiting;
            await current.SendAsync(message).ConfigureAwait(false);
            var finished = await Task.WhenAny(waiting.Task, Task.Delay(Globals.Timeout)).ConfigureAwait(false);
            if (finished != waiting.Task)
            {
                pending.TryRemove(message.ID, out _);
                throw new TimeoutException("No answer to " + member + " from " + GetAddress() + " within " + Globals.Timeout);
            }
            var answer = await waiting.Task.ConfigureAwait(false);
            if (answer.Kind == MessageKind.Error)
            {
                if (answer.ErrorType == typeof(ServiceNotFoundException).FullName || answer.ErrorType == typeof(IncompatibleApiException).FullName)
                    throw new RemoteCallException(answer.Error, answer.ErrorType);
                var unformatted = RemotableBase.ServerExceptionUnformatter?.Invoke(answer.Error);
                throw unformatted ?? new RemoteCallException(answer.Error, answer.ErrorType);
            }
            return answer;
        }

        public void Subscribe(Remotable proxy, string member)
        {
            bool first;
            lock (subscribers)
            {
                var key = (proxy.ContractID, member);
                first = !subscribers.TryGetValue(key, out var list);
                if (first)
                    subscribers[key] = list = new List<Remotable>();
                if (!list.Contains(proxy))
                    list.Add(proxy);
            }
            if (first && IsConnected)
                Send(MessageKind.Subscribe, proxy.ContractID, member, null).GetAwaiter().GetResult();
        }

        public void Unsubscribe(Remotable proxy, string member)
        {
            bool last = false;
            lock (subscribers)
            {
                var key = (proxy.ContractID, member);
                if (subscribers.TryGetValue(key, out var list) && list.Remove(proxy) && list.Count == 0)
                {
                    subscribers.Remove(key);
                    last = true;
                }
            }
            if (last && IsConnected)
                _ = Send(MessageKind.Unsubscribe, proxy.ContractID, member, null);
        }

        public void Dispose()
        {
            var current = connection;
            connection = null;
            current?.Dispose();
            SetState(ConnectionState.Disconnected);
        }
    }
}
