/*
 * Converts an object to ClientScope with as; mismatches give null.
 */
namespace CoreLib
{
    internal sealed class StoreOptions
    {
        internal static ClientScope PublishGroup(object colorInstance)
        {
            return colorInstance as ClientScope;
        }
    }
}
