using System.Net;
using CoreLib;
using Seldevel.Model;
using Xunit;

namespace Tests
{
    public class RouteTests
    {
        [Fact]
        public void ARouteWithTheSameHostsIsReusedAndOneThatChangesAtAHopIsKeptAsANewRoute()
        {
            var hosts = new Hosts();
            ViewScope Host(string ip) => hosts.GetOrAddHost(null, ip, IPAddress.Parse(ip));
            var routes = new NetworkService();
            var first = routes.CloseComponent(new ActivityConverter(new[] { Host("10.0.0.1"), Host("10.0.0.2"), Host("10.0.0.3") }), out var found);
            Assert.False(found);

            var again = routes.CloseComponent(new ActivityConverter(new[] { Host("10.0.0.1"), Host("10.0.0.2"), Host("10.0.0.3") }), out found);
            Assert.True(found);
            Assert.Same(first, again);

            var changed = routes.CloseComponent(new ActivityConverter(new[] { Host("10.0.0.1"), Host("10.0.0.9"), Host("10.0.0.3") }), out found);
            Assert.False(found);
            Assert.NotSame(first, changed);
            Assert.Equal(2, routes.NavigateControl.Count);
        }

        [Fact]
        public void AHostAnsweringAtTwoHopsKeepsItsLastAndARouteShortensToTheTargetsHop()
        {
            var hosts = new Hosts();
            var gateway = hosts.GetOrAddHost(null, "gateway", IPAddress.Parse("10.0.0.1"));
            var target = hosts.GetOrAddHost(null, "target", IPAddress.Parse("10.0.0.5"));
            var route = new ActivityConverter(new[] { gateway, hosts.EmptyHost, gateway, hosts.EmptyHost, target, hosts.EmptyHost });

            route.Hosts.FixDuplicateOrdering();
            Assert.False(route.Hosts.HasHostAtHop(1));
            Assert.Same(gateway, route.Hosts[3]);
            Assert.Same(hosts.EmptyHost, route.Hosts[2]);

            route.Hosts.TryGetHopNumber(target, out var targetHop);
            route.Hosts.ShortenToHop(targetHop);
            Assert.Same(target, route.Hosts.LastHost);
            Assert.Equal((ushort)5, route.Hosts.LastHopNumber);
        }

        [Fact]
        public void ARoutesLossIsItsLostPacketsOverAllItsPackets()
        {
            var bucket = new ResourceSettings { LatencyCount = 1, LostPacketCount = 3 };

            Assert.Equal(75f, bucket.LostPacketPc);
        }
    }
}
