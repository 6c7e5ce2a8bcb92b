using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class PartitionSerializer
    {
        internal static IEnumerator<ProcessEditor> colorInstance;
    }
}
