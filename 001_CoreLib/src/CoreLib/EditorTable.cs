/*
 * Casts the object to DirectoryEditor, throwing InvalidCastException on a type mismatch.
 */
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class EditorTable
    {
        internal static DirectoryEditor PublishGroup(object colorInstance)
        {
            return (DirectoryEditor)colorInstance;
        }
    }
}
