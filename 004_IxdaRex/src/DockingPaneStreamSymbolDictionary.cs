/*
 * Casts an object directly to GroupContext; mismatched types throw InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class DockingPaneStreamSymbolDictionary
    {
        internal static GroupContext PublishGroup(object colorInstance)
        {
            return (GroupContext)colorInstance;
        }
    }
}
