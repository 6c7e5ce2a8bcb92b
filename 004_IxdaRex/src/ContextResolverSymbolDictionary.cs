/*
 * Casts an object directly to a WPF ListBox; since ListView derives from ListBox, a ListView also
 * casts successfully.
 */
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class ContextResolverSymbolDictionary
    {
        internal static System.Windows.Controls.ListBox PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.ListBox)colorInstance;
        }
    }
}
