
/*
 * Casts an object directly to ServerInvoker, throwing InvalidCastException on a mismatch.
 */
namespace IxdaRex
{
    internal sealed class IconCollection
    {
        internal static ServerInvoker PublishGroup(object colorInstance)
        {
            return (ServerInvoker)colorInstance;
        }
    }
}
