using System.Threading.Tasks;
using CoreLib;
using Remoting;
using Seldevel.Controller;
using Seldevel.Licensing;
using Xunit;

namespace Tests
{
    public partial class EngineTests
    {
        /// <summary>
        /// The engine served as the service host serves it (ping server, licence service, alert
        /// system and screen service on a server transport, here on a free port of this machine),
        /// and the program's connection to it over a client transport with the same API. Each
        /// served object is found under the name its proxy uses; the member names the proxies call
        /// are hidden strings, so the first remote member is not found, on the served object.
        /// </summary>
        [Fact]
        public async Task TheClientConnectionReachesTheServedObjectsUpToTheirHiddenMemberNames()
        {
            var api = new APIInfo("Service", 1, 1);
            using var transport = new BasicTcpServer(api, "1.0");
            transport.Start(0);
            var (store, server) = StartServer(transport);
            using var storeScope = store;
            using var pingServer = server;
            FileInvoker.QuoteDrive(new Product());
            var licensing = new BookmarkLoader(new MemoryLicenceStore(), transport);
            licensing.ValidateLicense().Apply(LicenseStatusMode.Free);
            using var alerts = new Seldevel.Alerts.AlertSystem(store.MasterStorage.AlertConfigStorage, server, licensing, transport);
            using var screen = new ScreenService.ScreenServer(null, transport);
            using var client = new BasicTcpClient("127.0.0.1", transport.Port, api);
            await client.ConnectAsync();

            var licenceCall = await Assert.ThrowsAsync<RemoteCallException>(() => ServerConnection.Create(client));
            Assert.Contains("MissingMemberException: Member '" + typeof(BookmarkLoader).FullName + ".", licenceCall.Message);
            var pingServerCall = Assert.Throws<RemoteCallException>(() => new ToolboxSerializer("PingServer", client).GetCollectorByID("collector"));
            Assert.Contains("MissingMemberException: Member '" + typeof(QueueResolver).FullName + ".", pingServerCall.Message);
            // The collector check is called by its own name, with the ID as its argument.
            Assert.False(new ToolboxSerializer("PingServer", client).ContainsCollectorKey("collector"));
        }
    }
}
