/*
 * Returns true when left is at least as long as right.
 */
using System;

namespace Utils
{
    internal sealed class ActivityDesignerSymbolDictionary
    {
        internal static bool PublishGroup(TimeSpan left, TimeSpan right)
        {
            return left >= right;
        }
    }
}
