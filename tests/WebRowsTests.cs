using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CoreLib;
using WebInterface;
using Xunit;

namespace Tests
{
    public partial class EngineTests
    {
        [Fact]
        public async Task TheWebPagesOfATraceAndOfASummaryShowTheirHopRows()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            using var client = await StartWeb(server, "secret", null);
            try
            {
                await client.GetStringAsync("/cmd/newtarget?target=127.0.0.1");
                var collector = server.GetCollectorByID(server.GetCollectorSessionData().Single().CollectorID);
                var page = "";
                for (var waited = 0; !page.Contains("<td>127.0.0.1</td>") && waited < 100; waited++)
                {
                    await Task.Delay(200);
                    page = await client.GetStringAsync("/cmd?ID=" + collector.CollectorID);
                }
                Assert.Contains("<td>127.0.0.1</td>", page);

                page = await client.GetStringAsync("/cmd/newsummary?name=first");
                var summaryID = Regex.Match(page, "cmd/closesummary\\?ID=([^\"&]+)").Groups[1].Value;
                await client.GetStringAsync("/cmd/addhost?ID=" + summaryID + "&host=" + collector.CollectorID);
                for (var waited = 0; !page.Contains("<tr><td>1</td><td>127.0.0.1</td>") && waited < 100; waited++)
                {
                    await Task.Delay(200);
                    page = await client.GetStringAsync("/cmd?ID=" + summaryID);
                }
                Assert.Contains("<tr><td>1</td><td>127.0.0.1</td>", page);
            }
            finally
            {
                DeviceEventArgsSymbolDictionary.AllocateFile();
            }
        }

        [Fact]
        public async Task TheWebPageOfARunningTraceShowsItsHopRowTheFirstTimeItIsOpened()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            var collectorID = server.CreateNewTrace("127.0.0.1", System.Net.IPAddress.Loopback, null, null, TimeSpan.FromSeconds(1), null, true);
            var collector = (BitmapProvider)server.GetCollectorByID(collectorID);
            for (var waited = 0; collector.Entities.SampleSets.Count < 2 && waited < 100; waited++)
                await Task.Delay(100);
            using var client = await StartWeb(server, "secret", null);
            try
            {
                Assert.Contains("<td>127.0.0.1</td>", await client.GetStringAsync("/cmd?ID=" + collectorID));
            }
            finally
            {
                DeviceEventArgsSymbolDictionary.AllocateFile();
            }
        }
    }
}
