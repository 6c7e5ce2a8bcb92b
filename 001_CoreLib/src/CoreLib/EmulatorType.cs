/*
 * Tells whether the first decimal is at least the second; 1.0m against 1m yields true.
 */
using ScreenResources;

namespace CoreLib
{
    internal sealed class EmulatorType
    {
        internal static bool PublishGroup(decimal colorInstance, decimal nextAddress)
        {
            return colorInstance >= nextAddress;
        }
    }
}
