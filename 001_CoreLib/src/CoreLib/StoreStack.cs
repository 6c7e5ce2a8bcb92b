/*
 * Converts a decimal to float, rounding to the nearest representable float.
 */
using Seldevel.ExceptionManagement;


namespace CoreLib
{
    internal sealed class StoreStack
    {
        internal static float PublishGroup(decimal colorInstance)
        {
            return (float)colorInstance;
        }
    }
}
