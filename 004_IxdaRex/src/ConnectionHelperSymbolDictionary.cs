/*
 * Casts an object to ComboBoxSentinelItem with as, so any other item or null comes back as null
 * and can be told apart by a null check.
 */
using ActiproSoftware.Windows;
using System.Runtime.InteropServices.ComTypes;

namespace IxdaRex
{
    internal sealed class ConnectionHelperSymbolDictionary
    {
        internal static IxdaRex.WPF.ComboBoxSentinelItem PublishGroup(object colorInstance)
        {
            return colorInstance as IxdaRex.WPF.ComboBoxSentinelItem;
        }
    }
}
