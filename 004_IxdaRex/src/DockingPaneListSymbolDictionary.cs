/*
 * Casts an object to MenuItemManager with as, returning null instead of throwing when the type
 * does not match.
 */
using ActiproSoftware.Windows.Controls.Docking;
using System.Collections.Concurrent;

namespace IxdaRex
{
    internal sealed class DockingPaneListSymbolDictionary
    {
        internal static MenuItemManager PublishGroup(object colorInstance)
        {
            return colorInstance as MenuItemManager;
        }
    }
}
