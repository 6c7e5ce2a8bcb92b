using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class DeviceLayout
    {
        internal static KeyValuePair<string, object>[] colorInstance;
    }
}
