/*
 * Returns the BigInteger plus one; the caller's own value is left unchanged.
 */
using System.Numerics;

namespace Utils
{
    internal sealed class BookmarkLoaderSymbolDictionary
    {
        internal static BigInteger PublishGroup(BigInteger value)
        {
            return ++value;
        }
    }
}
