/*
 * Casts an object to ComboBoxItem with as; a plain data item, such as a string in a ComboBox, is
 * not a ComboBoxItem, so it yields null.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IxdaRex
{
    internal sealed class DeviceScopeSymbolDictionary
    {
        internal static System.Windows.Controls.ComboBoxItem PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.ComboBoxItem;
        }
    }
}
