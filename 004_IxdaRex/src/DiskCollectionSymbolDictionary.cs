/*
 * Casts an object directly to CollectionContainer; null stays null, and other types throw
 * InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class DiskCollectionSymbolDictionary
    {
        internal static System.Windows.Data.CollectionContainer PublishGroup(object colorInstance)
        {
            return (System.Windows.Data.CollectionContainer)colorInstance;
        }
    }
}
