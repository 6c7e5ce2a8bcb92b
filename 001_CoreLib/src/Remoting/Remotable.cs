using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Remoting
{
    /// <summary>An object that takes part in remoting, named by its ContractID.</summary>
    public abstract class RemotableBase : IDisposable
    {
        /// <summary>Turns an exception thrown by a served object into the text sent back.</summary>
        public static Func<Exception, string> ServerExceptionFormatter;

        /// <summary>Turns the text of a remote exception back into an exception on the client.</summary>
        public static Func<string, Exception> ServerExceptionUnformatter;

        string contractID;

        public string ContractID
        {
            get => contractID;
            set
            {
                var old = contractID;
                contractID = value;
                if (old != value)
                    OnContractIDChanged(old);
            }
        }

        protected virtual void OnContractIDChanged(string oldID)
        {
        }

        public virtual void Dispose()
        {
        }

        internal static string FormatException(Exception ex)
        {
            return ServerExceptionFormatter != null ? ServerExceptionFormatter(ex) : ex.GetType().FullName + ": " + ex.Message;
        }
    }

    /// <summary>
    /// A client-side proxy of an object served on the other side of a transport: calls and event
    /// subscriptions go to the served object with the same ContractID.
    /// </summary>
    public abstract class Remotable : RemotableBase
    {
        readonly object sync = new object();
        readonly Dictionary<string, List<Delegate>> handlers = new Dictionary<string, List<Delegate>>();
        readonly Dictionary<string, List<Delegate>> firstHandlers = new Dictionary<string, List<Delegate>>();

        protected Remotable()
        {
        }

        protected Remotable(string objectName, IClientTransport transport)
        {
            ContractID = objectName;
            SetTransport(transport);
        }

        [JsonIgnore]
        public IClientTransport Transport { get; private set; }

        /// <summary>Binds the proxy to a transport and carries its event subscriptions over.</summary>
        public virtual void SetTransport(IClientTransport transport)
        {
            string[] subscribed;
            lock (sync)
                subscribed = handlers.Keys.Union(firstHandlers.Keys).ToArray();
            foreach (var member in subscribed)
                Transport?.Unsubscribe(this, member);
            Transport = transport;
            foreach (var member in subscribed)
                Transport?.Subscribe(this, member);
        }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            if (context.Context is IClientTransport transport)
                SetTransport(transport);
        }

        public string GetMemberName([CallerMemberName] string memberName = null)
        {
            return memberName;
        }

        public void DoRemoteFunction(string member, params object[] args)
        {
            Wait(DoRemoteFunctionAsync(member, args));
        }

        public T DoRemoteFunction<T>(string member, params object[] args)
        {
            return Wait(DoRemoteFunctionAsync<T>(member, args));
        }

        public Task DoRemoteFunctionAsync(string member, params object[] args)
        {
            return CallAsync(member, args);
        }

        public async Task<T> DoRemoteFunctionAsync<T>(string member, params object[] args)
        {
            var result = await CallAsync(member, args).ConfigureAwait(false);
            return (T)Serializer.FromToken(result, typeof(T), Serializer.Create(Transport));
        }

        Task<JToken> CallAsync(string member, object[] args)
        {
            var transport = Transport ?? throw new InvalidOperationException("The proxy " + ContractID + " has no transport.");
            var serializer = Serializer.Create(transport);
            return transport.CallAsync(ContractID, member, (args ?? new object[] { null }).Select(a => Serializer.ToToken(a, serializer)).ToArray());
        }

        static T Wait<T>(Task<T> task)
        {
            return task.ConfigureAwait(false).GetAwaiter().GetResult();
        }

        static void Wait(Task task)
        {
            task.ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public void SubscribeEvent(Delegate handler, string member)
        {
            Add(handlers, handler, member);
        }

        /// <summary>Adds a handler that runs before the others each time the event comes.</summary>
        public void SubscribeEventFirstCalled(string member, Delegate handler)
        {
            Add(firstHandlers, handler, member);
        }

        public void UnsubscribeEvent(Delegate handler, string member)
        {
            if (handler == null)
                return;
            bool last;
            lock (sync)
            {
                if (!handlers.TryGetValue(member, out var list) || !list.Remove(handler))
                    return;
                if (list.Count == 0)
                    handlers.Remove(member);
                last = !handlers.ContainsKey(member) && !firstHandlers.ContainsKey(member);
            }
            if (last)
                Transport?.Unsubscribe(this, member);
        }

        void Add(Dictionary<string, List<Delegate>> map, Delegate handler, string member)
        {
            if (handler == null)
                return;
            bool first;
            lock (sync)
            {
                first = !handlers.ContainsKey(member) && !firstHandlers.ContainsKey(member);
                if (!map.TryGetValue(member, out var list))
                    map[member] = list = new List<Delegate>();
                list.Add(handler);
            }
            if (first)
                Transport?.Subscribe(this, member);
        }

        /// <summary>Called by the transport when the served object raised the event.</summary>
        public void RaiseRemoteEvent(string member, JToken[] args)
        {
            Delegate[] targets;
            lock (sync)
            {
                targets = (firstHandlers.TryGetValue(member, out var first) ? first : Enumerable.Empty<Delegate>())
                    .Concat(handlers.TryGetValue(member, out var rest) ? rest : Enumerable.Empty<Delegate>()).ToArray();
            }
            var serializer = Serializer.Create(Transport);
            foreach (var handler in targets)
            {
                var parameters = handler.Method.GetParameters();
                var values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                    values[i] = Serializer.FromToken(i < args.Length ? args[i] : null, parameters[i].ParameterType, serializer);
                handler.DynamicInvoke(values);
            }
        }

        public override void Dispose()
        {
            string[] subscribed;
            lock (sync)
            {
                subscribed = handlers.Keys.Union(firstHandlers.Keys).ToArray();
                handlers.Clear();
                firstHandlers.Clear();
            }
            foreach (var member in subscribed)
                Transport?.Unsubscribe(this, member);
            base.Dispose();
        }
    }

    /// <summary>
    /// An object served to clients. Without a transport it works in-process only; with one, it is
    /// registered under its ContractID and clients call its members and subscribe to its events.
    /// </summary>
    public abstract class RemotableService : RemotableBase
    {
        /// <param name="transport">The server transport, or null for in-process use.</param>
        /// <param name="name">The object's name.</param>
        /// <param name="wellKnown">True to serve the object under its name; false to add a unique part.</param>
        protected RemotableService(IServerTransport transport, string name, bool wellKnown)
        {
            ContractID = wellKnown ? name : name + "." + Guid.NewGuid().ToString("N");
            Transport = transport;
            Transport?.RegisterService(this);
        }

        [JsonIgnore]
        public IServerTransport Transport { get; private set; }

        protected override void OnContractIDChanged(string oldID)
        {
            if (Transport == null)
                return;
            Transport.UnregisterService(this, oldID);
            Transport.RegisterService(this);
        }

        public override void Dispose()
        {
            Transport?.UnregisterService(this, ContractID);
            base.Dispose();
        }
    }
}
