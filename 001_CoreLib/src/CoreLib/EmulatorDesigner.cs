using System.Net;
using System.Net.NetworkInformation;

namespace CoreLib
{
    /// <summary>
    /// One entry of the system's neighbour (ARP) table, as DockingPaneSettings reads it.
    /// </summary>
    public class EmulatorDesigner
    {
        public EmulatorDesigner(IPAddress address, PhysicalAddress macAddress)
        {
            Address = address;
            MacAddress = macAddress;
        }

        public IPAddress Address { get; }
        public PhysicalAddress MacAddress { get; }
    }
}
