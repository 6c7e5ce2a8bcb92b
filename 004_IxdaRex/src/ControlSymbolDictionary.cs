/*
 * Casts an object directly to a WPF ProgressBar; null stays null, and other types throw
 * InvalidCastException.
 */
using IxdaRex.WPF;

namespace IxdaRex
{
    internal sealed class ControlSymbolDictionary
    {
        internal static System.Windows.Controls.ProgressBar PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.ProgressBar)colorInstance;
        }
    }
}
