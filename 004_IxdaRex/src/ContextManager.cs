/*
 * Casts an object directly to a ScrollViewer, throwing InvalidCastException when it is some other
 * type.
 */
namespace IxdaRex
{
    internal sealed class ContextManager
    {
        internal static System.Windows.Controls.ScrollViewer PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.ScrollViewer)colorInstance;
        }
    }
}
