using Seldevel.Model;

namespace CoreLib
{
    internal sealed class PartitionStack
    {
        internal static RouteHosts colorInstance;
    }
}
