/*
 * Converts an object to PathStack with as, null on mismatch.
 */
namespace CoreLib
{
    internal sealed class StubInvoker
    {
        internal static PathStack PublishGroup(object colorInstance)
        {
            return colorInstance as PathStack;
        }
    }
}
