using System;

namespace CoreLib
{
    internal sealed class PackageInfo
    {
        internal static Object colorInstance;
    }
}
