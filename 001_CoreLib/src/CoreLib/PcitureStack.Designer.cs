using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class PcitureStack
    {
        internal static IEnumerator<ActivityConverter> colorInstance;
    }
}
