/*
 * Casts an object directly to Visual, the WPF base for rendered elements; non-visual objects throw
 * InvalidCastException, and null stays null.
 */
using IxdaRex.WPF.Helpers;
using System.Windows;
using System.Windows.Media;

namespace IxdaRex
{
    internal sealed class DeviceSettingsSymbolDictionary
    {
        internal static System.Windows.Media.Visual PublishGroup(object colorInstance)
        {
            return (System.Windows.Media.Visual)colorInstance;
        }
    }
}
