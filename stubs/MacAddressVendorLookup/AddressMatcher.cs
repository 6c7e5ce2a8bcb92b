// Stand-in for the MacAddressVendorLookup library (not served by any registry). Without its
// vendor database it matches no address.
using System.Net.NetworkInformation;

namespace MacAddressVendorLookup
{
    /// <summary>Reads the vendor database; here there is none.</summary>
    public class MacVendorBinaryReader
    {
    }

    /// <summary>Finds the vendor of a hardware address; knows no vendor.</summary>
    public class AddressMatcher
    {
        public string FindInfo(PhysicalAddress address) => null;
    }
}
