/*
 * Casts the object to ProjectEditor with a direct cast, so a mismatched type throws
 * InvalidCastException.
 */
using System.ComponentModel.DataAnnotations;

namespace CoreLib
{
    internal sealed class EditorSerializer
    {
        internal static ProjectEditor PublishGroup(object colorInstance)
        {
            return(ProjectEditor)colorInstance;
        }
    }
}
