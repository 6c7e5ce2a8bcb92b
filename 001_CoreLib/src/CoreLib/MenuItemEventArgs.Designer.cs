using System.Net.NetworkInformation;

namespace CoreLib
{
    internal sealed class MenuItemEventArgs
    {
        internal static UnicastIPAddressInformation[] colorInstance;
    }
}
