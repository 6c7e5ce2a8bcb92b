/*
 * Casts an object directly to a WPF Hyperlink; a mismatched type throws InvalidCastException.
 */
using IxdaRex.WPF;

namespace IxdaRex
{
    internal sealed class ConfigStackSymbolDictionary
    {
        internal static System.Windows.Documents.Hyperlink PublishGroup(object colorInstance)
        {
            return (System.Windows.Documents.Hyperlink)colorInstance;
        }
    }
}
