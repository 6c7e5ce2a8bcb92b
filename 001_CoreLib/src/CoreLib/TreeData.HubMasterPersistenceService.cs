using Seldevel.Persistence;

namespace CoreLib
{
    /// <summary>
    /// Per-session sync counters shared with the hub; each Last*ID records the highest item of that
    /// kind already synced.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.Hub)]
    public class TreeNodeInfo : ISessionSyncState
    {
        private long hubSessionId;
        private long hubSentinelId;
        private string sessionUniqueId;
        private long lastCommentUpdateId;
        private long lastExceptionBundleId;
        private long lastHostUpdateId;
        private long lastRouteId;
        private long lastSampleSetId;

        /// <summary>
        /// Parameterless constructor required for hub remoting; all counters start at zero and the
        /// unique ID at null.
        /// </summary>
        public TreeNodeInfo()
        {
        }

        public long HubSessionID
        {
            get { return hubSessionId; }
            set { hubSessionId = value; }
        }

        public long HubSentinelID
        {
            get { return hubSentinelId; }
            set { hubSentinelId = value; }
        }

        /// <summary>
        /// String identity of the session, separate from the numeric hub session and sentinel IDs.
        /// </summary>
        public string SessionUniqueID
        {
            get { return sessionUniqueId; }
            set { sessionUniqueId = value; }
        }

        public long LastCommentUpdateID
        {
            get { return lastCommentUpdateId; }
            set { lastCommentUpdateId = value; }
        }

        public long LastExceptionBundleID
        {
            get { return lastExceptionBundleId; }
            set { lastExceptionBundleId = value; }
        }

        public long LastHostUpdateID
        {
            get { return lastHostUpdateId; }
            set { lastHostUpdateId = value; }
        }

        /// <summary>
        /// A zero counter means nothing of that kind has been synced yet.
        /// </summary>
        public long LastRouteID
        {
            get { return lastRouteId; }
            set { lastRouteId = value; }
        }

        public long LastSampleSetID
        {
            get { return lastSampleSetId; }
            set { lastSampleSetId = value; }
        }
    }
}
