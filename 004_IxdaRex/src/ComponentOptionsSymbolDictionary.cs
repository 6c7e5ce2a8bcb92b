/*
 * Casts an object directly to a TabItem; null yields null, while any other type throws
 * InvalidCastException.
 */
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class ComponentOptionsSymbolDictionary
    {
        internal static System.Windows.Controls.TabItem PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.TabItem)colorInstance;
        }
    }
}
