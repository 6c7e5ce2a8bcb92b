/*
 * Casts an object to a WPF TextBlock with as, returning null on a mismatch or for null input.
 */
using System.Windows;

namespace IxdaRex
{
    internal sealed class DriveStreamSymbolDictionary
    {
        internal static System.Windows.Controls.TextBlock PublishGroup(object colorInstance)
        {
            return colorInstance as System.Windows.Controls.TextBlock;
        }
    }
}
