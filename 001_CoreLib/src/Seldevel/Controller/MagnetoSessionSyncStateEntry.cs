/*
 * A mutable record that ties a string unique ID, a sentinel ID and a session ID to one session
 * sync state.
 */
namespace Seldevel.Controller
{
    public class MagnetoSessionSyncStateEntry
    {
        public MagnetoSessionSyncStateEntry()
        {
        }

        public string MagnetoUniqueID { get; set; }
        public long SentinelID { get; set; }
        public long SessionID { get; set; }
        public MagHubShared.SessionSyncState.MagnetoSessionSyncState SessionSyncState { get; set; }
    }
}
