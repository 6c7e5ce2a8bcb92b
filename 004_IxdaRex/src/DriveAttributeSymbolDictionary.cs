/*
 * Casts an object to a RadioButton with as, so a different control type or null gives null rather
 * than an exception.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class DriveAttributeSymbolDictionary
    {
        internal static System.Windows.Controls.RadioButton PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.RadioButton;
        }
    }
}
