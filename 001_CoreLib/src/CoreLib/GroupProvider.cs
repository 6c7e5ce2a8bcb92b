using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class GroupProvider
    {
        /// <summary>
        /// A new array of the given length.
        /// </summary>
        internal static ISessionSyncState[] PublishGroup(int colorInstance) => new ISessionSyncState[colorInstance];
    }
}
