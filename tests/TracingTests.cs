using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CoreLib;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Settings;
using Xunit;

namespace Tests
{
    public partial class EngineTests
    {
        [Fact]
        public async Task ATargetStartedWhileOthersTraceGetsItsSampleSets()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            BitmapProvider Trace(string address) =>
                (BitmapProvider)server.GetCollectorByID(server.CreateNewTrace(address, IPAddress.Parse(address), null, null, TimeSpan.FromSeconds(1), null, true));
            var first = Trace("127.0.0.1");
            Trace("127.0.0.2");
            await Task.Delay(6000);

            // Its probes go out beside the queued probes of the others, not after them.
            var late = Trace("127.0.0.3");
            for (var waited = 0; late.Entities.SampleSets.Count == 0 && waited < 50; waited++)
                await Task.Delay(100);

            Assert.NotEqual(0, late.Entities.SampleSets.Count);
            Assert.NotEqual(0, first.Entities.SampleSets.Count);
        }

        [Fact]
        public async Task ATargetListWithALineThatDoesNotParseTracesTheOtherTargetsAndCompletes()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            var (licensing, _) = StartLicensing();
            var connection = await ServerConnection.Create(null, server, licensing, null, null);
            var summary = server.CreateNewSummary("list");
            using var view = new MemoryDictionary(server, summary, DisplaySettings.GetDefaults(), GeneralSettings.GetDefaults(),
                connection.SummaryColumnDefs, LicenseStatusMode.Free, true);
            var configID = QueueResolver.SettingStorage.GetServerSettings().Configurations[0].ID;
            var activity = new Activity(DeviceToken.colorInstance, new[] { "127.0.0.1", "   ", "127.0.0.2" }, view, TimeSpan.FromSeconds(1), configID);
            var errors = new ConcurrentQueue<string>();
            activity.NavigateControl += (message, error) => errors.Enqueue(message);

            await Task.Run(activity.QuoteBookmark).WaitAsync(TimeSpan.FromSeconds(30));

            Assert.True(activity.BatchTask.IsCompletedSuccessfully);
            Assert.Single(errors);
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, server.FindSummaryByUniqueID(summary.UniqueID).Hosts.Select(host => server.GetCollectorByID(host.CollectorID).TargetHost.IPAddress.ToString()).OrderBy(address => address).ToArray());
        }

        [Fact]
        public async Task ATraceViewBoundAsTheTraceWindowBindsItGetsHopRowsForEachTarget()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            var (licensing, _) = StartLicensing();
            var connection = await ServerConnection.Create(null, server, licensing, null, null);
            using var view = new ServerSet(server, licensing, DisplaySettings.GetDefaults(), GeneralSettings.GetDefaults(), connection.TargetColumnDefs, (action, timeout) => action());
            var rows = new ConcurrentQueue<string>();
            view.TraceGraphViewModel.QuoteDrive += (count, updated, maxLatency, zeroSamples) =>
            {
                foreach (var row in updated.Values)
                    rows.Enqueue(row.Collector.CollectorID);
            };
            async Task AssertRowsOf(string collectorID)
            {
                for (var waited = 0; !rows.Contains(collectorID) && waited < 100; waited++)
                    await Task.Delay(100);
                Assert.Contains(collectorID, rows);
            }

            // A new trace window shows its collector live.
            var first = server.CreateNewTrace("127.0.0.1", IPAddress.Loopback, null, null, TimeSpan.FromSeconds(1), null, true);
            view.UncheckToolbox(server.GetCollectorByID(first));
            await AssertRowsOf(first);

            // A second target in the same window (StartNewTrace).
            view.UnregisterPane(true);
            view.ColumnQueue.IsLiveScrolling = true;
            await view.DisposeBuilder("127.0.0.2", IPAddress.Parse("127.0.0.2"), null, view.QuoteDrive(), view.AllocateFile(), true);
            await AssertRowsOf(view.CollectorID);
        }
    }
}
