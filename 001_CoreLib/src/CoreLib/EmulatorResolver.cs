/*
 * Casts the object to MemorySite, throwing InvalidCastException when the runtime type differs.
 */
using LocalizationResources;

namespace CoreLib
{
    internal sealed class EmulatorResolver
    {
        internal static MemorySite PublishGroup(object colorInstance)
        {
            return (MemorySite)colorInstance;
        }
    }
}
