// Stand-in for the cloud hub server, which can't be had: a plain hub on 127.0.0.1 that keeps each
// program's sentinels in memory and passes the hub messages between a program and its sentinels.
// Registering with a licence key is always refused, and it sends no mail.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace MagHub
{
    public class MagHubServer : IDisposable
    {
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, JsonObject>> sentinels = new ConcurrentDictionary<string, ConcurrentDictionary<string, JsonObject>>();
        private readonly ConcurrentDictionary<string, WebSocket> sockets = new ConcurrentDictionary<string, WebSocket>();
        private WebApplication app;
        private long nextID;

        /// <summary>
        /// Starts the hub on a free port of 127.0.0.1 and gives its address.
        /// </summary>
        public string Start()
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            app = builder.Build();
            app.UseWebSockets();
            app.MapGet("/api/magneto/{magneto}/sentinels", (string magneto) => Results.Json(Of(magneto).Values.ToArray()));
            app.MapPost("/api/magneto/{magneto}/sentinels", async (string magneto, HttpRequest request) =>
            {
                var body = await Read(request);
                var id = Interlocked.Increment(ref nextID);
                var sentinel = new JsonObject { ["ID"] = id, ["UniqueID"] = Guid.NewGuid().ToString("N"), ["Name"] = body?["Name"]?.GetValue<string>(), ["IsOnline"] = false };
                Of(magneto)[(string)sentinel["UniqueID"]] = sentinel;
                return Results.Json(sentinel);
            });
            app.MapGet("/api/magneto/{magneto}/sentinels/{id:long}", (string magneto, long id) =>
            {
                var sentinel = Of(magneto).Values.FirstOrDefault(s => (long)s["ID"] == id);
                return sentinel == null ? Results.NotFound() : Results.Json(new { AllSessions = 0, AssociatedSessions = 0, Info = sentinel });
            });
            app.MapDelete("/api/sentinels/{unique}", (string unique) =>
            {
                foreach (var owned in sentinels.Values)
                    owned.TryRemove(unique, out _);
                return Results.Json(new { });
            });
            app.MapGet("/api/magneto/{magneto}/autoconfiglink", (string magneto, HttpRequest request) =>
                Results.Json(new { Success = true, Result = $"{request.Scheme}://{request.Host}/sentinel/{Guid.NewGuid():N}" }));
            app.MapPost("/api/sentinels/{unique}/magiclink", () => Results.Json(new { Success = false, Result = "This hub sends no mail." }));
            app.MapPost("/api/magneto/{magneto}/mail", () => Results.Json(new { Success = false, Result = "This hub sends no mail." }));
            app.MapPost("/api/magneto", () => Results.Json(new { Success = false, Result = "The licence is refused." }));
            app.MapPost("/api/agents", () => Results.Json(new { Success = false, Result = "The agent is not known." }));
            app.Map("/ws", Relay);
            app.StartAsync().GetAwaiter().GetResult();
            return app.Urls.First();
        }

        private ConcurrentDictionary<string, JsonObject> Of(string magneto) => sentinels.GetOrAdd(magneto, _ => new ConcurrentDictionary<string, JsonObject>());

        private static async Task<JsonNode> Read(HttpRequest request) => request.ContentLength > 0 ? await JsonNode.ParseAsync(request.Body) : null;

        /// <summary>
        /// A connection of a program or a sentinel; each message goes to the sentinel it names, or
        /// to the program it names.
        /// </summary>
        private async Task Relay(HttpContext context)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                return;
            }
            var key = context.Request.Query["mode"] + "/" + context.Request.Query["id"];
            using (var socket = await context.WebSockets.AcceptWebSocketAsync())
            {
                sockets[key] = socket;
                var buffer = new byte[8192];
                var text = new StringBuilder();
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    if (!result.EndOfMessage)
                        continue;
                    await Forward(text.ToString());
                    text.Clear();
                }
                sockets.TryRemove(key, out _);
            }
        }

        private async Task Forward(string json)
        {
            var body = JsonNode.Parse(json)?["Body"];
            var sentinelID = body?["SentinelID"]?.GetValue<long>();
            var target = sentinelID is long id && sentinels.Values.SelectMany(owned => owned.Values).FirstOrDefault(s => (long)s["ID"] == id) is JsonObject sentinel
                ? "sentinel/" + sentinel["UniqueID"]
                : "magneto/" + body?["MagnetoUniqueID"]?.GetValue<string>();
            if (sockets.TryGetValue(target, out var socket) && socket.State == WebSocketState.Open)
                await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(json)), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        public void Dispose() => app?.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }
}
