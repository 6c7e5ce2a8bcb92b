using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class PackageContext
    {
        internal static ActivityInvoker colorInstance;
    }
}
