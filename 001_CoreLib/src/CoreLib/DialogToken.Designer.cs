using MacAddressVendorLookup;

namespace CoreLib
{
    internal sealed class DialogToken
    {
        internal static MacVendorBinaryReader colorInstance;
    }
}
