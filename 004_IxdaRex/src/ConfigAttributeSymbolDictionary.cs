/*
 * Casts an object directly to ClientStream, throwing InvalidCastException on a mismatch.
 */
namespace IxdaRex
{
    internal sealed class ConfigAttributeSymbolDictionary
    {
        internal static ClientStream PublishGroup(object colorInstance)
        {
            return (ClientStream)colorInstance;
        }
    }
}
