/*
 * Casts an object directly to ProcessSite; mismatches throw InvalidCastException.
 */
namespace CoreLib
{
    internal sealed class StreamDictionary
    {
        internal static ProcessSite PublishGroup(object colorInstance)
        {
            return (ProcessSite)colorInstance;
        }
    }
}
