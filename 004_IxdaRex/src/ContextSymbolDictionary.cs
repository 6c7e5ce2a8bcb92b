/*
 * Casts an object to DialogDesigner with as, returning null for null or for other types.
 */
namespace IxdaRex
{
    internal sealed class ContextSymbolDictionary
    {
        internal static CoreLib.DialogDesigner PublishGroup(object colorInstance)
        {
            return colorInstance as CoreLib.DialogDesigner;
        }
    }
}
