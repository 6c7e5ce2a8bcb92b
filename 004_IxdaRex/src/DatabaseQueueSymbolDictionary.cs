/*
 * Casts an object to TreeViewItem with as, so a null result means the argument was null or some
 * other element type.
 */
using System.Collections.Concurrent;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class DatabaseQueueSymbolDictionary
    {
        internal static System.Windows.Controls.TreeViewItem PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.TreeViewItem;
        }
    }
}
