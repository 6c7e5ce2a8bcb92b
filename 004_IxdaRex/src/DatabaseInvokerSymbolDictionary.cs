/*
 * Casts an object directly to ReferenceAttribute, throwing InvalidCastException on a type
 * mismatch.
 */
namespace IxdaRex
{
    internal sealed class DatabaseInvokerSymbolDictionary
    {
        internal static ReferenceAttribute PublishGroup(object colorInstance)
        {
            return (ReferenceAttribute)colorInstance;
        }
    }
}
