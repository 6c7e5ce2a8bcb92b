using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class NodeEditor
    {
        internal static IEnumerator<OutlineDictionary> colorInstance;
    }
}
