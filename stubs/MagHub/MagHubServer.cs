// Stand-in for the cloud hub server, which can't be had: a plain hub on 127.0.0.1 that keeps each
// program's sentinels in memory and passes the hub messages between a program and its sentinels.
// A sentinel is online while its connection is open, and counts the sessions passed to it.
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
        /// <summary>For each sentinel (unique ID), the program of each new session passed to it.</summary>
        private readonly ConcurrentDictionary<string, ConcurrentQueue<string>> sessions = new ConcurrentDictionary<string, ConcurrentQueue<string>>();
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1);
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
            app.MapGet("/api/magneto/{magneto}/sentinels", (string magneto) => Results.Json(Of(magneto).Values.Select(Online).ToArray()));
            app.MapPost("/api/magneto/{magneto}/sentinels", async (string magneto, HttpRequest request) =>
                Results.Json(Create(magneto, (await Read(request))?["Name"]?.GetValue<string>())));
            app.MapGet("/api/magneto/{magneto}/sentinels/{id:long}", (string magneto, long id) =>
            {
                var sentinel = Of(magneto).Values.FirstOrDefault(s => (long)s["ID"] == id);
                if (sentinel == null)
                    return Results.NotFound();
                var passed = sessions.GetOrAdd((string)sentinel["UniqueID"], _ => new ConcurrentQueue<string>());
                return Results.Json(new { AllSessions = passed.Count, AssociatedSessions = passed.Count(program => program == magneto), Info = Online(sentinel) });
            });
            app.MapDelete("/api/sentinels/{unique}", (string unique) =>
            {
                foreach (var owned in sentinels.Values)
                    owned.TryRemove(unique, out _);
                return Results.Json(new { });
            });
            app.MapGet("/api/magneto/{magneto}/autoconfiglink", (string magneto, HttpRequest request) =>
                Results.Json(new { Success = true, Result = $"{request.Scheme}://{request.Host}/sentinel/{Create(magneto, null)["UniqueID"]}" }));
            app.MapPost("/api/sentinels/{unique}/magiclink", () => Results.Json(new { Success = false, Result = "This hub sends no mail." }));
            app.MapPost("/api/magneto/{magneto}/mail", () => Results.Json(new { Success = false, Result = "This hub sends no mail." }));
            app.MapPost("/api/magneto", () => Results.Json(new { Success = false, Result = "The licence is refused." }));
            app.MapPost("/api/agents", () => Results.Json(new { Success = false, Result = "The agent is not known." }));
            app.Map("/ws", Relay);
            app.StartAsync().GetAwaiter().GetResult();
            return app.Urls.First();
        }

        private ConcurrentDictionary<string, JsonObject> Of(string magneto) => sentinels.GetOrAdd(magneto, _ => new ConcurrentDictionary<string, JsonObject>());

        /// <summary>
        /// A new sentinel of the program.
        /// </summary>
        private JsonObject Create(string magneto, string name)
        {
            var sentinel = new JsonObject { ["ID"] = Interlocked.Increment(ref nextID), ["UniqueID"] = Guid.NewGuid().ToString("N"), ["Name"] = name, ["IsOnline"] = false };
            Of(magneto)[(string)sentinel["UniqueID"]] = sentinel;
            return sentinel;
        }

        /// <summary>
        /// The sentinel, online while its connection is open.
        /// </summary>
        private JsonObject Online(JsonObject sentinel)
        {
            sentinel["IsOnline"] = sockets.TryGetValue("sentinel/" + sentinel["UniqueID"], out var socket) && socket.State == WebSocketState.Open;
            return sentinel;
        }

        private static async Task<JsonNode> Read(HttpRequest request) => request.ContentLength > 0 ? await JsonNode.ParseAsync(request.Body) : null;

        /// <summary>
        /// A connection of a program or a sentinel, whose messages are passed on (Forward).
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
                    await Forward(key, text.ToString());
                    text.Clear();
                }
                sockets.TryRemove(key, out _);
            }
        }

        /// <summary>
        /// A program's message goes to the sentinel its SentinelID names; a sentinel's message goes
        /// to the program that owns the sentinel, stamped with the sentinel's ID.
        /// </summary>
        private async Task Forward(string sender, string json)
        {
            var envelope = JsonNode.Parse(json);
            var body = envelope?["Body"] as JsonObject;
            string target;
            if (sender.StartsWith("sentinel/"))
            {
                var unique = sender.Substring("sentinel/".Length);
                var owner = sentinels.FirstOrDefault(owned => owned.Value.ContainsKey(unique));
                if (owner.Value == null)
                    return;
                if (body != null && body.ContainsKey("SentinelID"))
                    body["SentinelID"] = (long)owner.Value[unique]["ID"];
                target = "magneto/" + owner.Key;
            }
            else
            {
                var sentinelID = body?["SentinelID"]?.GetValue<long>();
                var sentinel = sentinels.Values.SelectMany(owned => owned.Values).FirstOrDefault(s => (long)s["ID"] == sentinelID);
                if (sentinel == null)
                    return;
                target = "sentinel/" + sentinel["UniqueID"];
                if (envelope["Type"]?.GetValue<string>()?.EndsWith(".CreateNewSessionMessage") == true)
                    sessions.GetOrAdd((string)sentinel["UniqueID"], _ => new ConcurrentQueue<string>()).Enqueue(sender.Substring("magneto/".Length));
            }
            if (!sockets.TryGetValue(target, out var socket) || socket.State != WebSocketState.Open)
                return;
            await sending.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(envelope.ToJsonString())), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                sending.Release();
            }
        }

        public void Dispose() => app?.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }
}
