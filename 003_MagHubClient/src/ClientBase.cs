using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MagHubClient
{
    /// <summary>
    /// A connection to the hub: messages go both ways over a web socket as JSON envelopes naming
    /// the message type ({"Type": ..., "Body": ...}); the hub's queries are HTTP calls under /api.
    /// The connection maintainer keeps the socket open, reconnecting after a drop.
    /// </summary>
    public abstract class ClientBase : IDisposable
    {
        private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(5);
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly BlockingCollection<object> outbox = new BlockingCollection<object>();
        private readonly HttpClient http;
        private ClientWebSocket socket;
        private Task maintainer;

        protected ClientBase(string magHubServer, string mode, string uniqueID)
        {
            MagHubServer = magHubServer.TrimEnd('/');
            Mode = mode;
            UniqueID = uniqueID;
            http = new HttpClient { BaseAddress = new Uri(MagHubServer + "/") };
        }

        /// <summary>
        /// Raised with each message the hub sends.
        /// </summary>
        public event Action<object> MessageReceived;

        public event Action<MagHubClientConnectionState> ConnectionStateChanged;

        public string MagHubServer { get; }
        public string Mode { get; }
        public string UniqueID { get; }
        public MagHubClientConnectionState ConnectionState { get; private set; }
        public string LastConnectionErrorMessage { get; private set; }

        /// <summary>
        /// Opens the connection and keeps it open until the client is disposed.
        /// </summary>
        public void StartConnectionMaintainer()
        {
            if (maintainer == null)
                maintainer = Task.Run(MaintainConnection);
        }

        /// <summary>
        /// Queues a message for the hub; it is sent once the connection is open.
        /// </summary>
        public void PostOutboundMessage(object message) => outbox.Add(message);

        /// <summary>
        /// Sends a message and waits for the first reply of type T that the matcher accepts.
        /// </summary>
        public async Task<T> SendMessageWithExpectedResponse<T>(CancellationToken token, object message, Func<T, bool> matcher)
        {
            var reply = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            void OnMessage(object received)
            {
                if (received is T typed && matcher(typed))
                    reply.TrySetResult(typed);
            }
            MessageReceived += OnMessage;
            try
            {
                using (token.Register(() => reply.TrySetCanceled(token)))
                {
                    PostOutboundMessage(message);
                    return await reply.Task.ConfigureAwait(false);
                }
            }
            finally
            {
                MessageReceived -= OnMessage;
            }
        }

        /// <summary>
        /// True when a web socket at the address answers a message with the same message.
        /// </summary>
        public static async Task<bool> TestWebSockets(string url)
        {
            try
            {
                using (var client = new ClientWebSocket())
                using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                {
                    await client.ConnectAsync(new Uri(url), timeout.Token).ConfigureAwait(false);
                    var probe = Encoding.UTF8.GetBytes("ping");
                    await client.SendAsync(new ArraySegment<byte>(probe), WebSocketMessageType.Text, true, timeout.Token).ConfigureAwait(false);
                    var buffer = new byte[64];
                    var result = await client.ReceiveAsync(new ArraySegment<byte>(buffer), timeout.Token).ConfigureAwait(false);
                    return Encoding.UTF8.GetString(buffer, 0, result.Count) == "ping";
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// An HTTP call to the hub; the JSON answer is read as T.
        /// </summary>
        protected async Task<T> Request<T>(HttpMethod method, string path, object body = null)
        {
            using (var request = new HttpRequestMessage(method, "api/" + path))
            {
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                using (var response = await http.SendAsync(request, cancellation.Token).ConfigureAwait(false))
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw OnRequestFailed((int)response.StatusCode, text);
                    return JsonConvert.DeserializeObject<T>(text);
                }
            }
        }

        protected virtual Exception OnRequestFailed(int statusCode, string text) => new HttpRequestException(text);

        private async Task MaintainConnection()
        {
            while (!cancellation.IsCancellationRequested)
            {
                try
                {
                    SetState(MagHubClientConnectionState.AttemptingConnection);
                    socket = new ClientWebSocket();
                    var address = new UriBuilder(MagHubServer + "/ws") { Query = "mode=" + Mode + "&id=" + Uri.EscapeDataString(UniqueID) };
                    address.Scheme = address.Scheme == Uri.UriSchemeHttp ? "ws" : "wss";
                    SetState(MagHubClientConnectionState.Connecting);
                    await socket.ConnectAsync(address.Uri, cancellation.Token).ConfigureAwait(false);
                    SetState(MagHubClientConnectionState.Connected);
                    using (var connection = CancellationTokenSource.CreateLinkedTokenSource(cancellation.Token))
                    {
                        var sending = Task.Run(() => SendLoop(connection.Token));
                        await ReceiveLoop().ConfigureAwait(false);
                        connection.Cancel();
                        await sending.ContinueWith(task => { }).ConfigureAwait(false);
                    }
                }
                catch (Exception exception)
                {
                    LastConnectionErrorMessage = exception.Message;
                }
                socket?.Dispose();
                SetState(MagHubClientConnectionState.NotConnected);
                try
                {
                    await Task.Delay(ReconnectDelay, cancellation.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private async Task SendLoop(CancellationToken token)
        {
            foreach (var message in outbox.GetConsumingEnumerable(token))
            {
                var envelope = new JObject { ["Type"] = message.GetType().FullName, ["Body"] = JObject.FromObject(message) };
                var bytes = Encoding.UTF8.GetBytes(envelope.ToString(Formatting.None));
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, token).ConfigureAwait(false);
            }
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[8192];
            var text = new StringBuilder();
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancellation.Token).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close)
                    return;
                text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                if (!result.EndOfMessage)
                    continue;
                var message = Read(text.ToString());
                text.Clear();
                if (message != null)
                    MessageReceived?.Invoke(message);
            }
        }

        /// <summary>
        /// The message an envelope holds, as its hub message type; null for a type this side
        /// doesn't know.
        /// </summary>
        private static object Read(string json)
        {
            var envelope = JObject.Parse(json);
            var type = typeof(MagHubShared.SentinelInfo).Assembly.GetType((string)envelope["Type"] ?? string.Empty);
            return type == null ? null : envelope["Body"]?.ToObject(type);
        }

        private void SetState(MagHubClientConnectionState state)
        {
            ConnectionState = state;
            ConnectionStateChanged?.Invoke(state);
        }

        public virtual void Dispose()
        {
            cancellation.Cancel();
            socket?.Dispose();
            http.Dispose();
        }
    }
}
