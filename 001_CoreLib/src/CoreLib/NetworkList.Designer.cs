using Seldevel.Alerts;

namespace CoreLib
{
    internal sealed class NetworkList
    {
        internal static HostMaskAlertBinding colorInstance;
    }
}
