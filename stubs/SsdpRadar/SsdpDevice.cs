// Stand-in for the SsdpRadar library (not served by any registry): a device that answered an
// SSDP search.
using System.Net;

namespace SsdpRadar
{
    public class SsdpDevice
    {
        public IPAddress RemoteEndPoint { get; set; }
        public string Location { get; set; }
        public string Server { get; set; }
        public string Usn { get; set; }
    }
}
