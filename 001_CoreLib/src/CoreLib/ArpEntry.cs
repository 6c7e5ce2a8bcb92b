/*
 * Pairs an IP address with a physical (MAC) address; both are set once in the constructor and only
 * read afterwards.
 */
using System.Net;
using System.Net.NetworkInformation;
using Seldevel.NetworkDiscovery;

namespace CoreLib {
    public class ArpEntry {
        private readonly IPAddress ip;
        private readonly PhysicalAddress macAddress;

        public ArpEntry (IPAddress ip, PhysicalAddress macAddress) { this.ip = ip; this.macAddress = macAddress; }

        public IPAddress IP { get { return this.ip; } }
        public PhysicalAddress MacAddress { get { return this.macAddress; } }
    }
}
