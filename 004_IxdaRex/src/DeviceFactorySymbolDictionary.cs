/*
 * Casts an object directly to a ContextMenu, so a non-menu argument throws InvalidCastException
 * instead of returning null.
 */
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class DeviceFactorySymbolDictionary
    {
        internal static System.Windows.Controls.ContextMenu PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.ContextMenu)colorInstance;
        }
    }
}
