/*
 * Casts an object to a WPF DataGrid with as; when the argument is null or not a DataGrid, the
 * result is null.
 */
using System.Windows.Controls;
using WindowsInstaller;

namespace IxdaRex
{
    internal sealed class ConditionSerializerSymbolDictionary
    {
        internal static System.Windows.Controls.DataGrid PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.DataGrid;
        }
    }
}
