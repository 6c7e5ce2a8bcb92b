/*
 * Casts an object to DataGridRow with as, producing null for null or non-row arguments.
 */
namespace IxdaRex
{
    internal sealed class ComponentProviderSymbolDictionary
    {
        internal static System.Windows.Controls.DataGridRow PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.DataGridRow;
        }
    }
}
