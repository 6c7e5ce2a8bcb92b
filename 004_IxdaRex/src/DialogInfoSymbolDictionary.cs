/*
 * Casts an object to TabItem with as, yielding null rather than throwing when the argument is null
 * or another type.
 */
using IxdaRex.WPF;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class DialogInfoSymbolDictionary
    {
        internal static System.Windows.Controls.TabItem PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.TabItem;
        }
    }
}
