using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CoreLib;
using Seldevel.Controller;
using Seldevel.Licensing;
using WebInterface;
using Xunit;

namespace Tests
{
    public partial class EngineTests
    {
        /// <summary>
        /// The web interface started as the program starts it once its licence allows, on a free
        /// port of this machine with an account, over the program's licence service; the client
        /// logs in with the given password.
        /// </summary>
        async Task<HttpClient> StartWeb(QueueResolver server, string password, Action<Exception> exceptions)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var ws = QueueResolver.SettingStorage.GetServerSettings().WebServerSettings;
            ws.ServerEnabled = true;
            ws.Port = port;
            ws.Username = "web";
            ws.Password = "secret";
            var (licensing, _) = StartLicensing();
            var connection = await ServerConnection.Create(null, server, licensing, null, null);
            DeviceEventArgsSymbolDictionary.FindXmlFile(connection, QueueResolver.SettingStorage,
                size => NGraphics.Platforms.Current.CreateImageCanvas(size, 1.0, true), folder, exceptions);
            var client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:" + port) };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("web:" + password)));
            return client;
        }

        [Fact]
        public async Task TheWebInterfaceStartsATraceAndRunsItsCommands()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            Exception failure = null;
            using var client = await StartWeb(server, "secret", error => failure = error);
            try
            {
                var page = await client.GetStringAsync("/cmd/newtarget?target=127.0.0.1");
                var collectorID = server.GetCollectorSessionData().Single().CollectorID;
                Assert.Contains("ID=" + collectorID, page);
                var collector = server.GetCollectorByID(collectorID);
                Assert.Equal(CollectorStatus.Running, collector.GetStatus());
                await client.GetStringAsync("/cmd/stoptrace?ID=" + collectorID);
                Assert.Equal(CollectorStatus.Paused, collector.GetStatus());
                await client.GetStringAsync("/cmd/resumetrace?ID=" + collectorID);
                Assert.Equal(CollectorStatus.Running, collector.GetStatus());
                var complete = new TaskCompletionSource();
                collector.TraceHopEvent += args => { if (args.TraceComplete) complete.TrySetResult(); };
                await complete.Task.WaitAsync(TimeSpan.FromSeconds(30));

                // The download's content type is hidden text (README), so the file is read
                // through the state the download reads it from.
                var state = new PageTableSymbolDictionary(await ServerConnection.Create(null, server, StartLicensing().Item1, null, null));
                var samples = new System.IO.MemoryStream();
                await state.DisableDatabase(collectorID).RebuildPciture(samples);
                Assert.NotEqual(0, samples.Length);

                page = await client.GetStringAsync("/cmd/newsummary?name=first");
                var summaryID = Regex.Match(page, "cmd/closesummary\\?ID=([^\"&]+)").Groups[1].Value;
                var summary = server.GetAllSummaryDetails().Single(details => details.Name == "first");
                await client.GetStringAsync("/cmd/addhost?ID=" + summaryID + "&host=" + collectorID);
                Assert.Single(server.FindSummaryByUniqueID(summary.UniqueID).Hosts);
                await client.GetStringAsync("/cmd/removefromsummary?ID=" + summaryID + "&host=" + collectorID + ":" + collector.TargetHost.HostID);
                Assert.Empty(server.FindSummaryByUniqueID(summary.UniqueID).Hosts);
                await client.GetStringAsync("/cmd/renamesummary?ID=" + summaryID + "&name=second");
                Assert.Equal("second", server.FindSummaryByUniqueID(summary.UniqueID).Name);
                await client.GetStringAsync("/cmd/closesummary?ID=" + summaryID);
                Assert.Null(server.FindSummaryByUniqueID(summary.UniqueID));
                Assert.Null(failure);
            }
            finally
            {
                DeviceEventArgsSymbolDictionary.AllocateFile();
            }
        }

        [Fact]
        public async Task TheWebInterfaceRefusesAWrongPassword()
        {
            var (store, server) = StartServer();
            using var storeScope = store;
            using var pingServer = server;
            using var client = await StartWeb(server, "wrong", null);
            try
            {
                Assert.True(DeviceEventArgsSymbolDictionary.PublishGroup);
                Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/cmd")).StatusCode);
            }
            finally
            {
                DeviceEventArgsSymbolDictionary.AllocateFile();
            }
            Assert.False(DeviceEventArgsSymbolDictionary.PublishGroup);
        }
    }
}
