/*
 * Converts an object to Enumeration with as, so null or any other type gives null.
 */
namespace CoreLib
{
    internal sealed class PluginService
    {
        internal static Seldevel.Utils.Enumeration PublishGroup(object colorInstance)
        {
            return colorInstance as Seldevel.Utils.Enumeration;
        }
    }
}
