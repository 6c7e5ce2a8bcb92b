/*
 * Converts an object to ExceptionBundle with as, returning null for null or mismatched input.
 */
namespace CoreLib
{
    internal sealed class PluginSerializer
    {
        internal static Seldevel.ExceptionManagement.ExceptionBundle PublishGroup(object colorInstance)
        {
            return colorInstance as Seldevel.ExceptionManagement.ExceptionBundle;
        }
    }
}
