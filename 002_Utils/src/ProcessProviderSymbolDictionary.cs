/*
 * Returns true when the two TimeSpan values are exactly equal.
 */
using System;

namespace Utils
{
    internal sealed class ProcessProviderSymbolDictionary
    {
        internal static bool PublishGroup(TimeSpan left, TimeSpan right)
        {
            return left == right;
        }
    }
}
