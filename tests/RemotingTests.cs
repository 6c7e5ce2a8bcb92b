using System;
using System.Threading;
using System.Threading.Tasks;
using Remoting;
using Xunit;

namespace Tests
{
    [Contract(1)]
    public interface IEchoService
    {
        [Member(1)] string Echo(string text);
        [Member(2)] event Action<string> Said;
    }

    public class EchoService : RemotableService, IEchoService
    {
        public EchoService(IServerTransport transport) : base(transport, "Echo", true) { }

        public event Action<string> Said;

        public string Echo(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            Said?.Invoke(text);
            return text + "!";
        }
    }

    public class EchoProxy : Remotable, IEchoService
    {
        public EchoProxy(IClientTransport transport) : base("Echo", transport) { }

        public string Echo(string text) => DoRemoteFunction<string>(GetMemberName(), text);

        public event Action<string> Said
        {
            add => SubscribeEvent(value, nameof(Said));
            remove => UnsubscribeEvent(value, nameof(Said));
        }
    }

    public class RemotingTests
    {
        static async Task<(BasicTcpServer, BasicTcpClient)> Connect()
        {
            var api = new APIInfo("EchoTest", 1, 0);
            var server = new BasicTcpServer(api, "1.0");
            server.Start(0);
            new EchoService(server);
            var client = new BasicTcpClient("127.0.0.1", server.Port, api);
            await client.ConnectAsync();
            return (server, client);
        }

        [Fact]
        public async Task CallAndEventCrossTheTransport()
        {
            var (server, client) = await Connect();
            using (server)
            using (client)
            {
                var proxy = new EchoProxy(client);
                var heard = new TaskCompletionSource<string>();
                proxy.Said += text => heard.TrySetResult(text);

                Assert.Equal("hello!", proxy.Echo("hello"));
                Assert.Equal("hello", await heard.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            }
        }

        [Fact]
        public async Task RemoteFailuresComeBackAsExceptions()
        {
            var (server, client) = await Connect();
            using (server)
            using (client)
            {
                var error = Assert.Throws<RemoteCallException>(() => new EchoProxy(client).Echo(null));
                Assert.Equal(typeof(ArgumentNullException).FullName, error.RemoteType);

                var missing = Assert.Throws<RemoteCallException>(() => new GhostProxy(client).Echo("x"));
                Assert.True(missing.IsCausedBy<ServiceNotFoundException>());
                Assert.True(CoreLib.AddinOptions.IsServiceFailure(missing));
            }
        }

        class GhostProxy : Remotable
        {
            public GhostProxy(IClientTransport transport) : base("Nobody", transport) { }
            public string Echo(string text) => DoRemoteFunction<string>(GetMemberName(), text);
        }
    }
}
