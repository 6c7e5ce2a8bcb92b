/*
 * Casts an object directly to MenuItemManager, throwing InvalidCastException instead of returning
 * null.
 */
using System.Collections.Concurrent;

namespace IxdaRex
{
    internal sealed class GroupTokenSymbolDictionary
    {
        internal static MenuItemManager PublishGroup(object colorInstance)
        {
            return (MenuItemManager)colorInstance;
        }
    }
}
