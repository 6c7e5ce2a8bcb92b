using Seldevel.ExceptionManagement;

namespace CoreLib
{
    internal sealed class PackageType
    {
        internal static Process colorInstance;
    }
}
