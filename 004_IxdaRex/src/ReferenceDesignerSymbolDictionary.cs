/*
 * Casts the object to ToolWindowContainer; an object of any other type throws InvalidCastException
 * rather than giving null.
 */
using ActiproSoftware.Windows.Controls.Docking;

namespace IxdaRex
{
    internal sealed class ReferenceDesignerSymbolDictionary
    {
        internal static ToolWindowContainer PublishGroup(object colorInstance)
        {
            return (ToolWindowContainer)colorInstance;
        }
    }
}
