using System.Diagnostics;

namespace CoreLib
{
    internal sealed class DeviceDictionary
    {
        internal static StackTrace[] colorInstance;
    }
}
