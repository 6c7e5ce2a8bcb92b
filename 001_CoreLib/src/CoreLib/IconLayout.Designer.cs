using Seldevel.Model;

namespace CoreLib
{
    internal sealed class IconLayout
    {
        internal static IRouteHostStat colorInstance;
    }
}
