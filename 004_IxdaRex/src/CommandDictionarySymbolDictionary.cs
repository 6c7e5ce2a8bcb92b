/*
 * Casts an object to a WPF ContextMenu with as; null input or any other type yields null, not an
 * exception.
 */
using IxdaRex.WPF.Helpers;

namespace IxdaRex
{
    internal sealed class CommandDictionarySymbolDictionary
    {
        internal static System.Windows.Controls.ContextMenu PublishGroup(object colorInstance) {
            return colorInstance as System.Windows.Controls.ContextMenu;
        }
    }
}
