/*
 * Casts an object directly to a WPF TreeView; a TreeViewItem or any other object throws
 * InvalidCastException.
 */
using IxdaRex.WPF;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class FormTypeSymbolDictionary
    {
        internal static System.Windows.Controls.TreeView PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.TreeView)colorInstance;
        }
    }
}
