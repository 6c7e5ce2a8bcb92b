using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class BitmapSerializer
    {
        internal static ICollectorSessionData[] colorInstance;
    }
}
