/*
 * Casts an object to the docking ToolWindow type with as; any object of another type, or null,
 * yields null.
 */
using ActiproSoftware.Windows.Controls.Docking;

namespace IxdaRex
{
    internal sealed class FileEventArgsSymbolDictionary
    {
        internal static ActiproSoftware.Windows.Controls.Docking.ToolWindow PublishGroup(object colorInstance)
        {
            return colorInstance as ActiproSoftware.Windows.Controls.Docking.ToolWindow;
        }
    }
}
