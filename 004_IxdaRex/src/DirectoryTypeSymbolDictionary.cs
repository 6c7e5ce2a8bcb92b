/*
 * Casts an object directly to a WPF DataTemplate, throwing InvalidCastException for other types.
 */
namespace IxdaRex
{
    internal sealed class DirectoryTypeSymbolDictionary
    {
        internal static System.Windows.DataTemplate PublishGroup(object colorInstance)
        {
            return (System.Windows.DataTemplate)colorInstance;
        }
    }
}
