using System;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace CoreLib
{
    public class RegistrySet : StoreSet, IDisposable
    {
        #region Public Events

        public event Action<Exception> PublishGroup;

        public event NetworkAttribute ClearMenuItem;

        public event NetworkAttribute SearchBookmark;

        public event PaneConverter IncreasePlugin;

        #endregion

        #region Public Constructors

        public RegistrySet()
        {
        }

        #endregion
        #region Public Properties

        public SettingStorage settingStorage { get; set; }

        public WindowResolver MasterStorage { get; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Only session, target, magneto, sentinel and hub session IDs are copied; hubMagnetoId,
        /// collectorMode and finalHopOnly are accepted but not applied.
        /// </summary>
        public ActivityInvoker NavigateControl(string sessionId, string originalTarget, string magnetoId = "", string sentinelId = "", long hubMagnetoId = 0, long hubSessionId = 0, CollectorMode collectorMode = CollectorMode.Local, bool finalHopOnly = false)
        {
            return new TreeNodeEditor
            {
                SessionID = sessionId,
                OriginalTarget = originalTarget,
                MagnetoID = magnetoId,
                SentinelID = sentinelId,
                HubSessionID = hubSessionId
            };
        }

        public string CloseComponent(string sessionId)
        {
            // Returns null rather than an empty string, so callers must handle null.
            return null;
        }

        public void Dispose()
        {
        }

        public bool QuoteBookmark()
        {
            return false;
        }

        /// <summary>
        /// Returns whatever ServerResolver gives for zero, expected to be an empty snapshot list.
        /// </summary>
        public ISessionSnapshot[] AllocateFile()
        {
            return ServerResolver.PublishGroup(0);
        }

        /// <summary>
        /// Sync state is not kept per session here; the sessionId argument is ignored.
        /// </summary>
        public ISessionSyncState[] DisableDatabase(string sessionId)
        {
            return GroupProvider.PublishGroup(0);
        }

        public ISessionSnapshot[] UncheckPane(string sessionId)
        {
            return ServerResolver.PublishGroup(0);
        }

        public Assembly UnregisterPlugin(string sessionId)
        {
            return new Assembly();
        }

        public void FindAssistant(int value)
        {
        }

        public string[] ResolveBitmap()
        {
            return QueueTree.PublishGroup(0);
        }

        public ActivityInvoker QuoteDrive(string sessionId, bool flag)
        {
            return new TreeNodeEditor();
        }

        public void ClearIcon(LineService service, string sessionId, long hubSessionId)
        {
        }

        public long FindXmlFile(string sessionId)
        {
            return 0;
        }

        /// <summary>
        /// The range spans from DateTime.MinValue to DateTime.MaxValue, so any time check against
        /// it passes.
        /// </summary>
        public void SaveTextFile(out DateTime start, out DateTime end, string sessionId, long hubSessionId)
        {
            start = DateTime.MinValue;
            end = DateTime.MaxValue;
        }

        public void DeleteVector(bool flag)
        {
        }

        public string SaveServer(string sessionId)
        {
            return string.Empty;
        }

        /// <summary>
        /// Always returns null; host and target come back empty.
        /// </summary>
        public DirectoryType FormatImage(string sessionId, out string host, out string target, out DateTimeRange range)
        {
            host = string.Empty;
            target = string.Empty;

            DateTime from = default(DateTime);
            CommandService.PublishGroup(ref from);
            // The end time starts from the adjusted start so the range is never built from two
            // unrelated defaults.
            DateTime to = from;
            CommandService.PublishGroup(ref to);
            range = new DateTimeRange(from, to);

            return null;
        }

        #endregion
    }
}
