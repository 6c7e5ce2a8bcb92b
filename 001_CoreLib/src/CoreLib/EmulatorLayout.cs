/*
 * Casts the object to ProjectInvoker, throwing InvalidCastException when the type does not match.
 */
namespace CoreLib
{
    internal sealed class EmulatorLayout
    {
        internal static ProjectInvoker PublishGroup(object colorInstance)
        {
            return (ProjectInvoker)colorInstance;
        }
    }
}
