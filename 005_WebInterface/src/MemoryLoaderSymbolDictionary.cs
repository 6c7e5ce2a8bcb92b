/*
 * Casts an object to MenuSite with as, giving null on mismatch.
 */
using CoreLib;

namespace WebInterface
{
    internal sealed class MemoryLoaderSymbolDictionary
    {
        internal static MenuSite PublishGroup(object value)
        {
            return value as MenuSite;
        }
    }
}
