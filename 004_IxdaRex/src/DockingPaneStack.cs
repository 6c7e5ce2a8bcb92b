/*
 * Casts an object directly to CommandDesigner, throwing InvalidCastException on any mismatch.
 */
using ActiproSoftware.Windows.Controls.Docking;

namespace IxdaRex
{
    internal sealed class DockingPaneStack
    {
        internal static CommandDesigner PublishGroup(object colorInstance)
        {
            return (CommandDesigner)colorInstance;
        }
    }
}
