using Seldevel.Licensing;

namespace CoreLib
{
    internal sealed class ActivityManager
    {
        internal static ILicense colorInstance;
    }
}
