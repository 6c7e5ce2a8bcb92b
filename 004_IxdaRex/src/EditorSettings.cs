/*
 * Casts an object directly to a StackPanel; other panels, such as a Grid, throw
 * InvalidCastException.
 */
using System.Windows.Automation.Provider;

namespace IxdaRex
{
    internal sealed class EditorSettings
    {
        internal static System.Windows.Controls.StackPanel PublishGroup(object colorInstance)
        {
            return (System.Windows.Controls.StackPanel)colorInstance;
        }
    }
}
