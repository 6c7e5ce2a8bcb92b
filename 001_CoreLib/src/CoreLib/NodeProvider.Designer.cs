using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class NodeProvider
    {
        internal static IEnumerator<string> colorInstance;
    }
}
