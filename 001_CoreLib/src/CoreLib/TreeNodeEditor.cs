using System;
using System.Collections.Generic;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;

namespace CoreLib
{
    /// <summary>
    /// Session record with stored identity fields; most load and sync operations do nothing.
    /// </summary>
    public class TreeNodeEditor : ActivityInvoker
    {
        #region Private Fields

        private long hubSessionId;
        private CollectorMode collectorMode;
        private string sessionId;
        private string sentinelId;
        private long hubSentinelId;
        private string magnetoId;
        private string originalTarget;
        private System.DateTime startDateTime;
        private System.DateTime endTimeAtLoaded;
        private ViewScope targetHost;
        /// <summary>
        /// Minus one marks a record that has no database row yet; the setter is private so only
        /// this class can assign it.
        /// </summary>
        private int dbId = -1;

        #endregion
        #region Public Constructors

        public TreeNodeEditor()
        {
        }

        #endregion
        #region Public Properties

        public int DbID
        {
            get { return dbId; }

            private set { dbId = value; }
        }

        public long HubSessionID
        {
            get { return hubSessionId; }
            set { hubSessionId = value; }
        }

        /// <summary>
        /// Fixed to local persistence; AllocateFile does not change it.
        /// </summary>
        public SessionPersistenceMode PersistenceMode
        {
            get { return SessionPersistenceMode.PersistLocally; }
        }

        /// <summary>
        /// Always Off; DisableDatabase does not change this value.
        /// </summary>
        public DynamicDnsMode DynamicDnsMode
        {
            get { return DynamicDnsMode.Off; }
        }

        /// <summary>
        /// Always false; UncheckPane does not change this value.
        /// </summary>
        public bool FinalHopOnly
        {
            get { return false; }
        }

        public void DisableDatabase(DynamicDnsMode mode)
        {
        }

        public void UncheckPane(bool finalHopOnly)
        {
        }

        public CollectorMode CollectorMode
        {
            get { return collectorMode; }
            set { collectorMode = value; }
        }

        #endregion
        #region Public Events

        public event System.Action QuoteDrive;

        public event ProjectEditor PublishGroup;

        public event System.Action<ProcessEditor> NavigateControl;

        #endregion
        #region Public Methods

        /// <summary>
        /// No ad hoc load cycles are counted, so this always reads zero.
        /// </summary>
        public int AdHocLoadCycles
        {
            get { return 0; }
        }

        public bool DisposeProcess
        {
            get { return false; }
        }

        public void QuoteBookmark(
            TreeNodeInvoker invoker,
            Seldevel.Model.Hosts hosts,
            Seldevel.Model.ProgressInfo progress
        )
        {
        }

        public void FindAssistant(
            ActivityConverter converter,
            TreeNodeInvoker invoker,
            Seldevel.Model.Hosts hosts
        )
        {
        }

        public void ClearMenuItem(
            ProcessEditor editor,
            TreeNodeInvoker invoker,
            Seldevel.Model.Hosts hosts
        )
        {
        }

        public void CloseComponent(
            ProcessEditor editor,
            TreeNodeInvoker invoker,
            Seldevel.Model.Hosts hosts,
            long id
        )
        {
        }

        public ActivityConverter ResolveBitmap(
            TreeNodeInvoker invoker,
            Seldevel.Model.Hosts hosts,
            long id
        )
        {
            return null;
        }

        /// <summary>
        /// Both outputs are read from UtcNow separately, so end can be a few ticks later than
        /// start.
        /// </summary>
        public void IncreasePlugin(
            TreeNodeInvoker invoker,
            Seldevel.Model.Hosts hosts,
            out System.DateTime start,
            out System.DateTime end
        )
        {
            start = System.DateTime.UtcNow;
            end = System.DateTime.UtcNow;
        }

        public void IncreasePlugin(
            TreeNodeInvoker invoker, Seldevel.Model.Hosts hosts,
            DirectoryType directory
        )
        {
        }

        public void DeleteVector(
            TreeNodeInvoker invoker,
            Seldevel.Model.Hosts hosts,
            System.DateTime start,
            System.DateTime end,
            int first,
            int second
        )
        {
        }

        public void EnableVector()
        {
        }

        public string SessionID
        {
            get { return sessionId; }
            set { sessionId = value; }
        }

        public string SentinelID
        {
            get { return sentinelId; }
            set { sentinelId = value; }
        }

        public long HubSentinelID
        {
            get { return hubSentinelId; }
            set { hubSentinelId = value; }
        }

        public string MagnetoID
        {
            get { return magnetoId; }
            set { magnetoId = value; }
        }

        public string OriginalTarget
        {
            get { return originalTarget; }
            set { originalTarget = value; }
        }

        public System.DateTime StartDateTime
        {
            get { return startDateTime; }
            set { startDateTime = value; }
        }

        public System.DateTime EndTimeAtLoaded
        {
            get { return endTimeAtLoaded; }
            set { endTimeAtLoaded = value; }
        }

        public ViewScope TargetHost
        {
            get { return targetHost; }
            set { targetHost = value; }
        }

        public void GenerateServer()
        {
        }

        public void FreeSelection(OutlineDictionary dictionary)
        {
        }

        public void GenerateEditor(int value)
        {
        }

        public void DeleteBitmap(ViewScope scope)
        {
        }

        public void AllocateFile(SessionPersistenceMode mode)
        {
        }

        /// <summary>
        /// Nothing is stored for a session that is not persisted, so nothing is written.
        /// </summary>
        public bool FindXmlFile(TreeNodeInvoker invoker, Seldevel.Model.Hosts hosts, bool all = true)
        {
            return false;
        }

        public void FormatImage(TreeNodeInvoker invoker, Seldevel.Model.Hosts hosts, System.DateTime start, System.DateTime end)
        {
        }

        public void SplitPage(TreeNodeInvoker invoker, System.DateTime start, int count)
        {
        }

        public void UnregisterPlugin()
        {
        }

        public ActivityConverter SaveTextFile(
            TreeNodeInvoker invoker,
            Seldevel.Model.Hosts hosts,
            System.DateTime time
        )
        {
            return null;
        }

        public System.ArraySegment<ProcessEditor> SearchBookmark(TreeNodeInvoker invoker, Seldevel.Model.Hosts hosts,
            System.DateTime start, System.DateTime end)
        {
            // Starts from a default segment, whose Array is null, before SolutionService fills it.
            ArraySegment<ProcessEditor> result = default(ArraySegment<ProcessEditor>);
            SolutionService.PublishGroup(ref result);
            return result;
        }

        public ProcessEditor[] SearchBookmark(TreeNodeInvoker invoker, Seldevel.Model.Hosts hosts,
            long fromId, long toId, int count)
        {
            // Ignores the ID range and count and returns the resolver result for zero.
            return PartitionEventArgs.PublishGroup(0);
        }

        public System.Collections.Generic.List<ActivityConverter> ClearIcon(
            TreeNodeInvoker invoker,
            Seldevel.Model.Hosts hosts,
            int count
        )
        {
            // A fresh empty list each call, so callers may add to it without affecting later
            // calls.
            return new List<ActivityConverter>();
        }

        public void SaveServer(Seldevel.Model.Hosts hosts)
        {
        }

        /// <summary>
        /// Reading this property always throws InvalidOperationException; callers must not touch
        /// it.
        /// </summary>
        public SymbolStack AggregateSampleRequests
        {
            get { throw new InvalidOperationException(); }
        }

        public void ListDevice()
        {
        }

        public void SelectMenuItem(TreeNodeInvoker invoker, List<ProcessEditor> editors)
        {
        }

        public void ProcessView()
        {
        }

        public void FindAction(long id, Seldevel.ExceptionManagement.ExceptionBundle bundle)
        {
        }

        public System.Collections.Generic.List<Seldevel.ExceptionManagement.ExceptionBundle> RegisterComponent()
        {
            // Returns a new empty list rather than null, so callers can enumerate it directly.
            return new List<ExceptionBundle>();
        }

        public void CloseServer()
        {
        }

        public void IncreasePane(long id)
        {
        }

        #endregion
    }
}
