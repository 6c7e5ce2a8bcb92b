/*
 * Casts an object directly to a WPF ListView; a plain ListBox is not a ListView, so it throws
 * InvalidCastException.
 */
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class DomainDesignerSymbolDictionary
    {
        internal static System.Windows.Controls.ListView PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.ListView)colorInstance;
        }
    }
}
