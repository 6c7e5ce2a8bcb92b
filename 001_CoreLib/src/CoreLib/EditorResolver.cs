/*
 * Casts the object to ViewList, throwing InvalidCastException when the runtime type does not
 * match.
 */
using LocalizationResources;

namespace CoreLib
{
    internal sealed class EditorResolver
    {
        internal static ViewList PublishGroup(object colorInstance)
        {
            return(ViewList)colorInstance;
        }
    }
}
