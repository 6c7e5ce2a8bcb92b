/*
 * Casts an object to NetworkTree with as, giving null on mismatch or null input.
 */
using CoreLib;

namespace WebInterface
{
    internal sealed class PcitureAttributeSymbolDictionary
    {
        internal static NetworkTree PublishGroup(object value)
        {
            return value as NetworkTree;
        }
    }
}
