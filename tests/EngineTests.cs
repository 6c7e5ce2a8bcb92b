using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CoreLib;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Xunit;

namespace Tests
{
    public partial class EngineTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"));

        /// <summary>The product the host program describes itself as.</summary>
        class Product : TreeNodeConverter
        {
            public ProductOS ProductOS => ProductOS.NotSpecified;
            public ConditionEditor AboutInfo { get; } = new ConditionEditor("Tests", "1.0", DateTime.UtcNow);
            public DialogEditor PP2Platform => DialogEditor.colorInstance;
            public string AppDataFolder => Path.GetTempPath();
            public string NavigateControl => "Tests";
            public string PublishGroup => "Tests";
            public string QuoteDrive => "Tests";
        }

        public EngineTests() => Directory.CreateDirectory(folder);
        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// A ping server on a store in the test folder, under a free licence, as the program makes it.
        /// </summary>
        (StoreScope, QueueResolver) StartServer(Remoting.IServerTransport transport = null, string program = "")
        {
            PacketGeneratorTests.RegisterSystemPing();
            var root = Directory.CreateDirectory(Path.Combine(folder, program)).FullName;
            var settings = new SettingStorage(root, ScreenResources.Resources.GetString);
            settings.EnsureDefaultSettingsCreated(LicenseStatusMode.Free);
            var store = StoreScope.DeleteBitmap<SQLitePCL.SQLite3Provider_e_sqlite3>(() => (int)ToolboxList.ResourceInvoker.nameAvailable, Path.Combine(root, "store"));
            return (store, new QueueResolver(new Product(), transport, settings, store, null, null, false) { EffectiveMode = () => LicenseStatusMode.Free });
        }

        [Fact]
        public async Task ATraceToLoopbackCompletesAndItsTargetShowsALatency()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;

            var collectorID = server.CreateNewTrace("127.0.0.1", IPAddress.Loopback, "localhost", null, TimeSpan.FromSeconds(1), null, false);
            var collector = server.GetCollectorByID(collectorID);
            var complete = new TaskCompletionSource<ITraceEventArgs>();
            collector.TraceHopEvent += args => { if (args.TraceComplete) complete.TrySetResult(args); };
            ((BitmapProvider)collector).ClearIcon += error => complete.TrySetException(error);
            Assert.Equal(CollectorStatus.Running, collector.Start());

            await complete.Task.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(new[] { collectorID }, server.GetRunningCollectorsIDs());
            Assert.True(collector.GetTargetHostAverageLatency(DateTime.MinValue, DateTime.MaxValue) >= 0);

            Assert.Equal(CollectorStatus.Paused, collector.Pause());
            await Task.Delay(1500);
            var traces = ((BitmapProvider)collector).Entities.SampleSets.Count;
            await Task.Delay(2500);
            Assert.Equal(traces, ((BitmapProvider)collector).Entities.SampleSets.Count);
            Assert.Empty(server.GetRunningCollectorsIDs());

            server.CloseCollector(collectorID);
            Assert.Equal(CollectorStatus.Closed, collector.GetStatus());
            Assert.False(server.ContainsCollectorKey(collectorID));
        }

        /// <summary>
        /// An alert system as the program makes it, with one alert on the trace's target: any
        /// latency fails its condition and each failure runs the action.
        /// </summary>
        static (Seldevel.Alerts.AlertSystem, Seldevel.Alerts.AlertConfig) AlertOnTarget(StoreScope store, QueueResolver server, BitmapProvider collector,
            string actionType, Func<Seldevel.Alerts.AlertAction> action, object actionSettings)
        {
            var alerts = new Seldevel.Alerts.AlertSystem(store.MasterStorage.AlertConfigStorage, server, null, null);
            alerts.RegisterConditionFactory<Seldevel.Alerts.Conditions.LatencyOverTimeCondition>("LatencyOverTime", "Latency over time");
            alerts.AlertActions.Add(actionType, new Seldevel.Alerts.AlertActionType { ID = actionType, Name = actionType, Constructor = action });
            var bundle = new Seldevel.Alerts.AlertComponentConfigBundle
            {
                AlertConfig = new Seldevel.Alerts.AlertConfig { Name = "any latency" },
                ConditionConfig = new Seldevel.Alerts.AlertConditionConfig { ConditionType = "LatencyOverTime", ConfigData = Newtonsoft.Json.Linq.JObject.FromObject(new { OverMS = -1, PercentOver = 0 }) },
                ActionConfigs = { new Seldevel.Alerts.AlertActionConfig { ActionType = actionType, StateTrigger = Seldevel.Alerts.ConditionStateTrigger.EachTimeAlertConditionsFail,
                    ConfigData = Newtonsoft.Json.Linq.JObject.FromObject(actionSettings) } }
            };
            alerts.SaveAlertConfigs(new[] { bundle });
            alerts.AddHostToAlert(bundle.AlertConfig.ID, collector.SessionID, collector.FindAssistant.HostID);
            return (alerts, bundle.AlertConfig);
        }

        [Fact]
        public async Task AnAlertOnTheTargetLogsItsActionEachTimeItsConditionFails()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            var collector = (BitmapProvider)server.GetCollectorByID(server.CreateNewTrace("127.0.0.1", IPAddress.Loopback, "localhost", null, TimeSpan.FromSeconds(1), null, false));
            var logFile = Path.Combine(folder, "alert.log");
            var (alerts, alert) = AlertOnTarget(store, server, collector, "LogToFile", () => new Seldevel.Alerts.Actions.LogToFile(), new { LogFile = logFile });
            Exception failure = null;
            collector.ClearIcon += error => failure = error;
            alerts.ContextException += error => failure = error;

            collector.Start();
            for (var waited = 0; failure == null && !alerts.GetAlertLogEntries().Any() && waited < 300; waited++)
                await Task.Delay(100);
            Assert.Null(failure);

            var entry = alerts.GetAlertLogEntries().First();
            Assert.Equal(alert.ID, entry.AlertID);
            Assert.Equal(collector.SessionID, entry.SessionID);
            Assert.True(File.Exists(logFile));
            Assert.Single(store.MasterStorage.AlertConfigStorage.ClearMenuItem().SessionHostAlertBindings);
        }

        [Fact]
        public async Task AnAlertsWebCallPostsItsBodyToTheListener()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            var collector = (BitmapProvider)server.GetCollectorByID(server.CreateNewTrace("127.0.0.1", IPAddress.Loopback, "localhost", null, TimeSpan.FromSeconds(1), null, false));
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using var http = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
            http.Start();
            var (alerts, alert) = AlertOnTarget(store, server, collector, "WebRestCall", () => new Seldevel.Alerts.Actions.WebRestCall(),
                new { RestAddress = $"http://127.0.0.1:{port}/alert", RestMethod = "POST", RestDataType = "text/plain", Body = "target down", MaxRequestFrequency = 3600, RetrySeconds = 1 });

            collector.Start();
            // A server error keeps the request queued; it comes again after RetrySeconds, while
            // MaxRequestFrequency holds back new ones.
            var failed = await http.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(30));
            failed.Response.StatusCode = 500;
            failed.Response.Close();
            var context = await http.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            context.Response.Close();

            Assert.Equal("POST", context.Request.HttpMethod);
            Assert.Equal("/alert", context.Request.Url.AbsolutePath);
            Assert.Equal("target down", body);
        }

        [Fact]
        public async Task AnAlertsEmailIsDeliveredToTheSmtpServerOfTheSettings()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            var smtp = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            var settings = QueueResolver.SettingStorage.GetServerSettings();
            settings.EmailSettings.SmtpServer = "127.0.0.1";
            settings.EmailSettings.ServerPort = ((IPEndPoint)smtp.LocalEndpoint).Port;
            settings.EmailSettings.ReturnAddress = "monitor@example.test";
            QueueResolver.SettingStorage.SaveServerSettings(settings);
            var collector = (BitmapProvider)server.GetCollectorByID(server.CreateNewTrace("127.0.0.1", IPAddress.Loopback, "localhost", null, TimeSpan.FromSeconds(1), null, false));
            AlertOnTarget(store, server, collector, "SendEmail", () => new Seldevel.Alerts.Actions.SendEmail { CreatePlatformCanvas = size => new NGraphics.SkiaImageCanvas(size, 1, false) },
                new { SendEmailTo = "admin@example.test" });

            collector.Start();
            using var client = await smtp.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(30));
            var mail = await Task.Run(() => ReceiveMail(client)).WaitAsync(TimeSpan.FromSeconds(30));
            smtp.Stop();

            Assert.Contains("RCPT TO:<admin@example.test>", mail);
            Assert.Contains("Subject: Alert on", mail);
        }

        /// <summary>
        /// Answers one SMTP session and gives what the client said.
        /// </summary>
        static string ReceiveMail(System.Net.Sockets.TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream);
            var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
            var said = new System.Text.StringBuilder();
            writer.WriteLine("220 test");
            for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                said.AppendLine(line);
                if (line.StartsWith("EHLO") || line.StartsWith("HELO"))
                    writer.WriteLine("250 test");
                else if (line == "DATA")
                {
                    writer.WriteLine("354 go on");
                    for (var data = reader.ReadLine(); data != null && data != "."; data = reader.ReadLine())
                        said.AppendLine(data);
                    writer.WriteLine("250 queued");
                }
                else if (line == "QUIT")
                {
                    writer.WriteLine("221 bye");
                    break;
                }
                else
                    writer.WriteLine("250 ok");
            }
            return said.ToString();
        }

        [Fact]
        public void ARouteChangedConditionFailsWhenANewHostJoinsTheRoute()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            var collector = (BitmapProvider)server.GetCollectorByID(server.CreateNewTrace("127.0.0.1", IPAddress.Loopback, "localhost", null, TimeSpan.FromSeconds(1), null, false));
            var alerts = new Seldevel.Alerts.AlertSystem(store.MasterStorage.AlertConfigStorage, server, null, null);
            alerts.RegisterConditionFactory<Seldevel.Alerts.Conditions.RouteChangedCondition>("RouteChanged", "Route changed");
            var condition = alerts.ConstructAlertCondition(null, new Seldevel.Alerts.AlertConditionConfig { ConditionType = "RouteChanged", ConfigData = new Newtonsoft.Json.Linq.JObject() },
                collector, collector.FindAssistant);
            var gateway = collector.Hosts.GetOrAddHost(null, "gateway", IPAddress.Parse("10.0.0.1"));
            var other = collector.Hosts.GetOrAddHost(null, "other", IPAddress.Parse("10.0.0.2"));
            var start = DateTime.UtcNow;
            void Trace(int second, params ViewScope[] hops)
            {
                var route = collector.Entities.Routes.CloseComponent(new ActivityConverter(hops), out _);
                collector.Entities.SampleSets.EnableVector(new ProcessEditor(false, start.AddSeconds(second), TimeSpan.FromSeconds(1), route));
                condition.NewSample(1, start.AddSeconds(second));
            }

            Trace(0, gateway, collector.FindAssistant);
            Trace(1, gateway, collector.FindAssistant);
            Assert.Equal(DatabaseTree.nextAddress, condition.CurrentConditionState);
            Trace(2, other, collector.FindAssistant);
            Assert.Equal(DatabaseTree.rootNode, condition.CurrentConditionState);
        }

        [Fact]
        public void ASummaryTakesHostsOfTwoTracesIsRenamedLosesOneAndCloses()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            var first = server.CreateNewTrace("127.0.0.1", IPAddress.Loopback, "localhost", null, TimeSpan.FromSeconds(1), null, false);
            var second = server.CreateNewTrace("127.0.0.2", IPAddress.Parse("127.0.0.2"), null, null, TimeSpan.FromSeconds(1), null, false);

            var summary = server.CreateNewSummary("two targets");
            server.AddHostToSummary(summary.UniqueID, first, server.GetCollectorByID(first).TargetHost.HostID);
            server.AddHostToSummary(summary.UniqueID, second, server.GetCollectorByID(second).TargetHost.HostID);
            Assert.Equal(2, server.FindSummaryByUniqueID(summary.UniqueID).Hosts.Count);

            ((AddinType)summary).SetName("renamed");
            ((AddinType)summary).RemoveHost(second, server.GetCollectorByID(second).TargetHost.HostID);
            var details = Assert.Single(server.GetAllSummaryDetails());
            Assert.Equal("renamed", details.Name);
            Assert.Single(details.Hosts);

            server.DeleteSummary(summary.UniqueID);
            Assert.Null(server.FindSummaryByUniqueID(summary.UniqueID));
            Assert.Null(server.GetCollectorByID("no such collector"));
        }

        [Fact]
        public async Task SentinelsAreCreatedListedAndDeletedThroughTheHub()
        {
            using var hub = new MagHub.MagHubServer();
            var hubAddress = hub.Start();
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            var cloud = QueueResolver.SettingStorage.GetServerSettings();
            cloud.CloudServerSettings.BetaEnablementProtocolUrl = hubAddress;
            QueueResolver.SettingStorage.SaveServerSettings(cloud);
            server.UseMagHubConfigUrl(hubAddress + "/magneto/program-1", true);
            Assert.True(server.IsMagnetoEnabled());

            var office = await server.CreateSentinel("office");
            var lab = await server.CreateSentinel("lab");
            Assert.Equal(new[] { "lab", "office" }, (await server.GetSentinels()).Select(sentinel => sentinel.Name).OrderBy(name => name).ToArray());
            Assert.Equal("office", (await server.GetSentinelInfo(office.ID)).Info.Name);

            await server.DeleteSentinel(lab.UniqueID);
            Assert.Equal(1, await server.GetSentinelCount());
            Assert.Equal("This hub sends no mail.", await server.SendSentinelMagicLink(office.UniqueID, "someone@example.test"));
        }

        [Fact]
        public void TwoAlertConfigurationsAreStoredUnderTheirOwnIDsAndReadBack()
        {
            using var store = StoreScope.DeleteBitmap<SQLitePCL.SQLite3Provider_e_sqlite3>(() => (int)ToolboxList.ResourceInvoker.nameAvailable, folder);
            var configs = store.MasterStorage.AlertConfigStorage;
            var slow = new Seldevel.Alerts.AlertConfig { Name = "slow" };
            var lost = new Seldevel.Alerts.AlertConfig { Name = "lost" };
            configs.AllocateFile(slow);
            configs.AllocateFile(lost);
            configs.QuoteDrive(new Seldevel.Alerts.HostMaskAlertBinding { AlertID = lost.ID, IPMask = Utils.EmulatorConverterSymbolDictionary.FromString("10.0.0.0/8") });

            var read = configs.ClearMenuItem();
            Assert.Equal(new[] { (slow.ID, "slow"), (lost.ID, "lost") }, read.AlertConfigs.Select(config => (config.ID, config.Name)).ToArray());
            Assert.NotEqual(slow.ID, lost.ID);
            Assert.True(Assert.Single(read.HostMaskAlertBindings).IPMask.IsIPInMask(IPAddress.Parse("10.1.2.3")));

            configs.UnregisterPlugin(slow.ID.ToString());
            Assert.Equal("lost", Assert.Single(configs.ClearMenuItem().AlertConfigs).Name);
        }

        [Fact]
        public void ASessionStoredInTheMasterStorageIsListedUntilItIsClosed()
        {
            using var store = StoreScope.DeleteBitmap<SQLitePCL.SQLite3Provider_e_sqlite3>(() => (int)ToolboxList.ResourceInvoker.nameAvailable, folder);
            var record = store.NavigateControl("session-1", "127.0.0.1");
            Assert.Equal("session-1", record.SessionID);

            var snapshot = Assert.Single(store.AllocateFile());
            Assert.Equal("session-1", snapshot.SessionID);
            Assert.Equal("127.0.0.1", snapshot.OriginalTarget);
            Assert.Equal(record.DbID, (int)snapshot.DbID);

            store.CloseComponent("session-1");
            Assert.Empty(store.AllocateFile());
        }
    }
}
