/*
 * Resets a DatabaseFactory variable passed by ref to its default.
 */
namespace CoreLib
{
    internal sealed class ServerTree
    {
        internal static void PublishGroup(ref DatabaseFactory colorInstance)
        {
            colorInstance = default(DatabaseFactory);
        }
    }
}
