/*
 * Compares two ControlElementPosition values with == and returns true when they are equal.
 */
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
    internal sealed class StoreType
    {
        internal static bool PublishGroup(ControlElementPosition colorInstance, ControlElementPosition nextAddress)
        {
            return colorInstance == nextAddress;
        }
    }
}
