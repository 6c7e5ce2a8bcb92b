/*
 * Clears the caller's nullable SessionPersistenceMode through the ref parameter, leaving it with
 * no value.
 */
using ScreenResources;
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class EditorTree
    {
        internal static void PublishGroup(ref SessionPersistenceMode? colorInstance)
        {
            colorInstance = default;
        }
    }
}
