using MagHubShared.SessionSyncState;

namespace CoreLib
{
    internal sealed class BookmarkSerializer
    {
        internal static MagnetoSessionSyncState[] colorInstance;
    }
}
