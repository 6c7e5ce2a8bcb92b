/*
 * Resets a List<ISummaryItem> enumerator passed by ref to its default value, which is tied to no
 * list.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class TreeNodeScope
    {
        internal static void PublishGroup(ref List<ISummaryItem>.Enumerator colorInstance)
        {
            colorInstance = default(List<ISummaryItem>.Enumerator);
        }
    }
}
