using Seldevel.Persistence;

namespace CoreLib
{
    /// <summary>
    /// Extension helpers that describe whether a paused session snapshot can be resumed.
    /// </summary>
    public static class PluginTree
    {
        /// <summary>
        /// Returns only the resume flag and discards the description text.
        /// </summary>
        public static bool PublishGroup(this ISessionSnapshot session)
        {
            bool canResume;
            // Comment placement rules: default state counts as paused, so snapshots with no state
            // set are also checked for a hostname.
            QuoteDrive(session, out canResume);
            return canResume;
        }

        public static string QuoteDrive(this ISessionSnapshot session)
        {
            bool canResume;
            return QuoteDrive(session, out canResume);
        }

        /// <summary>
        /// Resumable only when the state is Pause or the default state and the original target
        /// parses to a non-empty hostname; every other state yields false.
        /// </summary>
        public static string QuoteDrive(this ISessionSnapshot session, out bool canResume)
        {
            if (session.State == SessionState.Pause || session.State == default(SessionState))
            {
                if (!string.IsNullOrEmpty(PageProvider.Parse(session.OriginalTarget, false).Hostname))
                {
                    canResume = true;
                    return ViewTree.PublishGroup(11639);
                }

                canResume = false;
                return ViewTree.PublishGroup(11654);
            }

            canResume = false;
            return ViewTree.PublishGroup(11693);
        }
    }
}
