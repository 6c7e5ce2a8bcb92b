using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CoreLib;
using MagHubClient;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Seldevel.Controller;
using Xunit;

namespace Tests
{
    public partial class EngineTests
    {
        /// <summary>
        /// Two programs on the stand-in hub: a magneto with one sentinel, and the sentinel program
        /// configured from that sentinel's link, both connected.
        /// </summary>
        async Task<(QueueResolver, QueueResolver, ClientSentinelInfo, IDisposable)> StartMagnetoAndSentinel(string hubAddress)
        {
            var (magnetoStore, magneto) = StartServer(null, "magneto");
            var cloud = QueueResolver.SettingStorage.GetServerSettings();
            cloud.CloudServerSettings.BetaEnablementProtocolUrl = hubAddress;
            QueueResolver.SettingStorage.SaveServerSettings(cloud);
            magneto.UseMagHubConfigUrl(hubAddress + "/magneto/program-1", true);
            var sentinel = await magneto.CreateSentinel("office");

            var (sentinelStore, sentinelProgram) = StartServer(null, "sentinel");
            sentinelProgram.DisposeProcess(() => new MethodScope(() => null, () => null, () => new DeviceToken()));
            sentinelProgram.UseMagHubConfigUrl(hubAddress + "/sentinel/" + sentinel.UniqueID, false);
            for (var waited = 0; (magneto.CloseComponent.MagnetoClient.ConnectionState != MagHubClientConnectionState.Connected
                || sentinelProgram.CloseComponent.SentinelClient.ConnectionState != MagHubClientConnectionState.Connected) && waited < 100; waited++)
                await Task.Delay(100);
            return (magneto, sentinelProgram, sentinel, new System.Reactive.Disposables.CompositeDisposable(sentinelProgram, sentinelStore, magneto, magnetoStore));
        }

        [Fact]
        public async Task ASentinelTracesTheTargetItsMagnetoAsksForThroughTheHub()
        {
            using var hub = new MagHub.MagHubServer();
            var (magneto, sentinelProgram, sentinel, programs) = await StartMagnetoAndSentinel(hub.Start());
            using var started = programs;
            var (licensing, _) = StartLicensing();
            magneto.GetCurrentLicense = () => licensing.GetCurrent() as EditorManager;

            // A free licence has no cloud connect: the magneto refuses before it asks anything.
            await Assert.ThrowsAnyAsync<Exception>(() => magneto.CreateNewTraceOnSentinel("127.0.0.1", null, TimeSpan.FromSeconds(1), sentinel.ID, false));

            // Behind that check, the request the magneto sends.
            var client = magneto.CloseComponent.MagnetoClient;
            var request = new CreateNewSessionMessage
            {
                SentinelID = sentinel.ID, RequestUniqueID = Guid.NewGuid().ToString(), MagnetoUniqueID = client.MagnetoUniqueID, TargetDescription = "127.0.0.1", TraceInterval = 1000
            };
            var reply = await client.SendMessageWithExpectedResponse<CreateNewSessionResultMessage>(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token, request,
                answer => answer.SentinelID == sentinel.ID && answer.RequestUniqueID == request.RequestUniqueID);

            // The sentinel makes the trace for the magneto's target and answers this request; its
            // session's commands are hidden text, and their failure goes to the error handler.
            Assert.Equal(sentinel.UniqueID, reply.SentinelUniqueID);
            var traced = Assert.Single(sentinelProgram.DeleteBitmap());
            Assert.Equal(CollectorMode.Sentinel, traced.CollectorMode);
            Assert.Equal(sentinel.ID, traced.HubSentinelID);
            Assert.Equal(sentinel.UniqueID, traced.SentinelID);
            Assert.Equal(IPAddress.Loopback, traced.TargetHost.IPAddress);
            Assert.True(reply.Successful);
        }

        [Fact]
        public async Task ASentinelAcceptsAndRenewsADiscoveryEndsItOnTheStopAndItsDevicesReachTheMagneto()
        {
            using var hub = new MagHub.MagHubServer();
            var (magneto, sentinelProgram, sentinel, programs) = await StartMagnetoAndSentinel(hub.Start());
            using var started = programs;
            var devices = new System.Collections.Concurrent.ConcurrentQueue<ISentinelLndDeviceDataArgs>();
            magneto.SentinelLndDeviceDataReceived += devices.Enqueue;
            var scans = (System.Collections.IDictionary)typeof(QueueResolver).GetField("outlineStreams", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(sentinelProgram);

            // No protocol that leaves this machine is asked for.
            Assert.True(await magneto.StartLndOnSentinel(sentinel.ID, "scan-1", false, false, false, false));
            var scan = Assert.Single(scans.Values.Cast<object>());
            // The magneto renews a running discovery: the sentinel keeps its one scan.
            Assert.True(await magneto.StartLndOnSentinel(sentinel.ID, "scan-1", false, false, false, false));
            Assert.Same(scan, Assert.Single(scans.Values.Cast<object>()));

            // What the sentinel's scan sends for a device it found.
            sentinelProgram.CloseComponent.SentinelClient.PostOutboundMessage(new LndDataMessage
            {
                MagnetoUniqueID = "program-1", RequestGuid = "scan-1", LndDevices = new[] { new LndDeviceData { IP = "127.0.0.1", Hostname = "localhost" } }
            });
            for (var waited = 0; devices.IsEmpty && waited < 100; waited++)
                await Task.Delay(100);
            var device = Assert.Single(devices);
            Assert.Equal(sentinel.ID, device.SentinelID);
            Assert.Equal("127.0.0.1", device.IP);

            Assert.True(await magneto.StopLndOnSentinel(sentinel.ID, "scan-1"));
            for (var waited = 0; scans.Count > 0 && waited < 100; waited++)
                await Task.Delay(100);
            Assert.Empty(scans.Keys);
        }
    }
}
