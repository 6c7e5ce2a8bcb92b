/*
 * Casts an object directly to Memory, throwing InvalidCastException on a mismatch.
 */
namespace IxdaRex
{
    internal sealed class DiskConverterSymbolDictionary
    {
        internal static Memory PublishGroup(object colorInstance)
        {
            return (Memory)colorInstance;
        }
    }
}
