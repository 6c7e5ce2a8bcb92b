/*
 * Returns true when the two TimeSpan values differ.
 */
using System;

namespace Utils
{
    internal sealed class DomainSetSymbolDictionary
    {
        internal static bool PublishGroup(TimeSpan left, TimeSpan right)
        {
            return left != right;
        }
    }
}
