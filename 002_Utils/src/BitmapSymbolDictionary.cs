/*
 * Returns true only when left is strictly greater than right.
 */
using System;

namespace Utils
{
    internal sealed class BitmapSymbolDictionary
    {
        internal static bool PublishGroup(TimeSpan left, TimeSpan right)
        {
            return left > right;
        }
    }
}
