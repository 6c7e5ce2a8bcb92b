/*
 * Builds a NetworkInterfaceData from an adapter. PublishGroup fills in any missing IP properties
 * and address list on demand, and QuoteDrive keeps only the IPv4 and IPv6 unicast addresses, with
 * IPv4 ones listed first.
 */
using System.Collections.Generic;
using System.Linq;
using Seldevel.PacketGenerator;

namespace CoreLib {
    public static class MenuItemCollection {
        public static NetworkInterfaceData PublishGroup(this System.Net.NetworkInformation.NetworkInterface colorInstance, System.Net.NetworkInformation.IPInterfaceProperties nextAddress = null, System.Net.NetworkInformation.UnicastIPAddressInformation[] rootNode = null, Dictionary<string, string> nameAvailable = null) {
            nextAddress ??= colorInstance.GetIPProperties();
            rootNode ??= nextAddress.QuoteDrive();
            return new NetworkInterfaceData(colorInstance, rootNode, nameAvailable);
        }

        public static System.Net.NetworkInformation.UnicastIPAddressInformation[] QuoteDrive(this System.Net.NetworkInformation.IPInterfaceProperties colorInstance) {
            var unicastAddresses = colorInstance.UnicastAddresses;
            // OrderByDescending on a bool puts true (IPv4) before false (IPv6). LINQ ordering is
            // stable, so each family keeps the adapter's original order, for example [v6a, v4a,
            // v6b] becomes [v4a, v6a, v6b].
            return unicastAddresses.Where(static x => x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork || x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6).OrderByDescending(static x => x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToArray();
        }
    }
}
