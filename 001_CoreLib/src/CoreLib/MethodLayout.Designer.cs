using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class MethodLayout
    {
        internal static List<string> colorInstance;
    }
}
