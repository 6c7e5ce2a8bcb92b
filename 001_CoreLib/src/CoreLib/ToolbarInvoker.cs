/*
 * Compares two ControlElementPosition values with != and returns the result, the counterpart of
 * StoreType's == check.
 */
using Seldevel.ScriptedDOMPage;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class ToolbarInvoker
    {
        internal static bool PublishGroup(ControlElementPosition colorInstance, ControlElementPosition nextAddress)
        {
            return colorInstance != nextAddress;
        }
    }
}
