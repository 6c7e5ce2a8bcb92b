using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Remoting
{
    /// <summary>
    /// Serves the registered <see cref="RemotableService"/> objects to clients over TCP on the
    /// loopback address: runs each call on the named object and answers with its result or its
    /// exception, and forwards the object's events to the clients that subscribed to them.
    /// </summary>
    public class BasicTcpServer : IServerTransport
    {
        readonly APIInfo api;
        readonly ConcurrentDictionary<string, RemotableService> services = new ConcurrentDictionary<string, RemotableService>();
        readonly ConcurrentDictionary<int, ClientSession> clients = new ConcurrentDictionary<int, ClientSession>();
        TcpListener listener;
        int nextClientID;

        public BasicTcpServer(APIInfo api, string serverVersion)
        {
            this.api = api;
            ServerVersion = serverVersion;
        }

        public string ServerVersion { get; }

        /// <summary>The port listened on; useful after Start(0).</summary>
        public int Port { get; private set; }

        public event ContextExceptionHandler ContextExceptionEvent;
        public event MessageReceivedHandler MessageReceivedEvent;
        public event ClientEventHandler ClientConnectionStartedEvent;
        public event ClientEventHandler ClientConnectedEvent;
        public event ClientEventHandler ClientDisconnectedEvent;

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = AcceptLoop(listener);
        }

        public void RegisterService(RemotableService service)
        {
            if (service.ContractID != null)
                services[service.ContractID] = service;
        }

        public void UnregisterService(RemotableService service, string contractID)
        {
            if (contractID != null)
                ((ICollection<KeyValuePair<string, RemotableService>>)services).Remove(new KeyValuePair<string, RemotableService>(contractID, service));
        }

        public void StopListeningForClients()
        {
            listener?.Stop();
            listener = null;
            foreach (var session in clients.Values)
                session.Close();
        }

        public void Dispose()
        {
            StopListeningForClients();
        }

        async Task AcceptLoop(TcpListener listening)
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = await listening.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception) when (listener != listening)
                {
                    return;
                }
                catch (Exception ex)
                {
                    ContextExceptionEvent?.Invoke(this, ex);
                    return;
                }
                var session = new ClientSession(this, new Connection(tcp), Interlocked.Increment(ref nextClientID));
                clients[session.Info.ID] = session;
                _ = session.Run();
            }
        }

        sealed class ClientSession
        {
            readonly BasicTcpServer server;
            readonly Connection connection;
            readonly Dictionary<(string target, string member), (RemotableService service, EventInfo info, Delegate handler)> subscriptions
                = new Dictionary<(string, string), (RemotableService, EventInfo, Delegate)>();

            public ClientSession(BasicTcpServer server, Connection connection, int id)
            {
                this.server = server;
                this.connection = connection;
                Info = new ClientInfo { ID = id, EndPoint = connection.RemoteEndPoint };
            }

            public ClientInfo Info { get; }

            public async Task Run()
            {
                server.ClientConnectionStartedEvent?.Invoke(Info);
                try
                {
                    var hello = await connection.ReceiveAsync().ConfigureAwait(false);
                    if (hello == null || hello.Kind != MessageKind.Hello || !server.api.IsCompatibleWith(hello.API))
                    {
                        await connection.SendAsync(new Message { Kind = MessageKind.Error, Error = "Incompatible API: the server serves " + server.api, ErrorType = typeof(IncompatibleApiException).FullName }).ConfigureAwait(false);
                        return;
                    }
                    await connection.SendAsync(new Message { Kind = MessageKind.Hello, API = server.api, Result = server.ServerVersion }).ConfigureAwait(false);
                    server.ClientConnectedEvent?.Invoke(Info);
                    Message message;
                    while ((message = await connection.ReceiveAsync().ConfigureAwait(false)) != null)
                    {
                        server.MessageReceivedEvent?.Invoke(Info, message);
                        var received = message;
                        _ = Task.Run(() => Handle(received));
                    }
                }
                catch (Exception ex) when (!(ex is ObjectDisposedException))
                {
                    server.ContextExceptionEvent?.Invoke(server, ex);
                }
                finally
                {
                    Close();
                    server.clients.TryRemove(Info.ID, out _);
                    server.ClientDisconnectedEvent?.Invoke(Info);
                }
            }

            public void Close()
            {
                lock (subscriptions)
                {
                    foreach (var s in subscriptions.Values)
                        s.info.RemoveEventHandler(s.service, s.handler);
                    subscriptions.Clear();
                }
                connection.Dispose();
            }

            async Task Handle(Message message)
            {
                var reply = new Message { Kind = MessageKind.Result, ID = message.ID };
                try
                {
                    if (!server.services.TryGetValue(message.Target ?? "", out var service))
                        throw new ServiceNotFoundException("No object is served as " + message.Target);
                    switch (message.Kind)
                    {
                        case MessageKind.Call:
                            reply.Result = await Invoke(service, message.Member, message.Args ?? new JToken[0]).ConfigureAwait(false);
                            break;
                        case MessageKind.Subscribe:
                            Subscribe(service, message);
                            break;
                        case MessageKind.Unsubscribe:
                            Unsubscribe(message);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    while (ex is TargetInvocationException && ex.InnerException != null)
                        ex = ex.InnerException;
                    reply.Kind = MessageKind.Error;
                    reply.ErrorType = ex.GetType().FullName;
                    reply.Error = ex is ServiceNotFoundException ? ex.Message : RemotableBase.FormatException(ex);
                }
                try
                {
                    await connection.SendAsync(reply).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    server.ContextExceptionEvent?.Invoke(server, ex);
                }
            }

            static async Task<JToken> Invoke(RemotableService service, string member, JToken[] args)
            {
                var serializer = Serializer.Create();
                var type = service.GetType();
                var method = FindMembers(type, t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                    .FirstOrDefault(m => Named(m, member) && m.GetParameters().Length == args.Length && !m.IsGenericMethodDefinition);
                object result;
                if (method != null)
                {
                    var parameters = method.GetParameters();
                    var values = parameters.Select((p, i) => Serializer.FromToken(args[i], p.ParameterType, serializer)).ToArray();
                    result = method.Invoke(service, values);
                    if (result is Task task)
                    {
                        await task.ConfigureAwait(false);
                        var resultProperty = task.GetType().GetProperty("Result");
                        result = method.ReturnType.IsGenericType ? resultProperty?.GetValue(task) : null;
                    }
                }
                else
                {
                    var property = FindMembers(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                        .FirstOrDefault(p => Named(p, member))
                        ?? throw new MissingMemberException(type.FullName, member);
                    if (args.Length == 0)
                        result = property.GetValue(service);
                    else
                    {
                        property.SetValue(service, Serializer.FromToken(args[0], property.PropertyType, serializer));
                        result = null;
                    }
                }
                return Serializer.ToToken(result, serializer);
            }

            void Subscribe(RemotableService service, Message message)
            {
                var key = (message.Target, message.Member);
                lock (subscriptions)
                {
                    if (subscriptions.ContainsKey(key))
                        return;
                }
                var info = FindMembers(service.GetType(), t => t.GetEvents(BindingFlags.Public | BindingFlags.Instance))
                    .FirstOrDefault(e => Named(e, message.Member))
                    ?? throw new MissingMemberException(service.GetType().FullName, message.Member);
                var invoke = info.EventHandlerType.GetMethod("Invoke");
                var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
                var forward = Expression.Call(Expression.Constant(this), typeof(ClientSession).GetMethod(nameof(Forward), BindingFlags.NonPublic | BindingFlags.Instance),
                    Expression.Constant(message.Target), Expression.Constant(message.Member),
                    Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
                Expression body = invoke.ReturnType == typeof(void) ? (Expression)forward : Expression.Block(forward, Expression.Default(invoke.ReturnType));
                var handler = Expression.Lambda(info.EventHandlerType, body, parameters).Compile();
                lock (subscriptions)
                {
                    if (subscriptions.ContainsKey(key))
                        return;
                    subscriptions[key] = (service, info, handler);
                }
                info.AddEventHandler(service, handler);
            }

            void Unsubscribe(Message message)
            {
                lock (subscriptions)
                {
                    if (subscriptions.Remove((message.Target, message.Member), out var s))
                        s.info.RemoveEventHandler(s.service, s.handler);
                }
            }

            void Forward(string target, string member, object[] args)
            {
                var serializer = Serializer.Create();
                var message = new Message { Kind = MessageKind.Event, Target = target, Member = member, Args = args.Select(a => Serializer.ToToken(a, serializer)).ToArray() };
                connection.SendAsync(message).ContinueWith(t => server.ContextExceptionEvent?.Invoke(server, t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }

            /// <summary>The public members of the type and its bases, then those of its interfaces, which reach explicit implementations.</summary>
            static IEnumerable<T> FindMembers<T>(Type type, Func<Type, IEnumerable<T>> members)
            {
                return members(type).Concat(type.GetInterfaces().SelectMany(members));
            }

            static bool Named(MemberInfo info, string name)
            {
                return info.Name == name;
            }
        }
    }
}
