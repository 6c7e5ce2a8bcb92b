using System.Collections.Generic;
using CoreLib;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace WebInterface
{
    /// <summary>
    /// The web interface's state, one for the running server: the connection it serves, the trace
    /// views per collector ID (built on first use) and the summary views per summary ID.
    /// A host is addressed as its collector ID, then HostSeparator, then its host ID.
    /// </summary>
    public class PageTableSymbolDictionary
    {
        public const char HostSeparator = ':';

        public readonly Dictionary<string, ServerSet> colorInstance = new Dictionary<string, ServerSet>();

        private readonly Dictionary<string, MemoryDictionary> summaries = new Dictionary<string, MemoryDictionary>();

        public PageTableSymbolDictionary(ServerConnection connection)
        {
            Connection = connection;
            PublishGroup = AssemblySetSymbolDictionary.PublishGroup(connection.PingServer);
        }

        public ServerConnection Connection { get; }

        public QueueResolver PublishGroup { get; }

        public BitmapTable TargetColDefs => Connection.TargetColumnDefs;

        public BitmapTable SummaryColDefs => Connection.SummaryColumnDefs;

        /// <summary>
        /// The trace view of a collector ID or of a host ID; null when no such collector runs.
        /// </summary>
        public ServerSet DisableDatabase(string id)
        {
            string collectorID = id.Split(HostSeparator)[0];
            lock (colorInstance)
            {
                if (!colorInstance.TryGetValue(collectorID, out ServerSet span))
                {
                    ICollector collector = PublishGroup.GetCollectorByID(collectorID);
                    if (collector == null)
                        return null;
                    span = new ServerSet(PublishGroup, Connection.LicenseService, DisplaySettings.GetDefaults(), GeneralSettings.GetDefaults(),
                        TargetColDefs.NavigateControl(), new BuilderContext((action, delay) => action()));
                    span.TestStore(collector, true);
                    // The page has no graph to pick a range with: its range is all the trace's data.
                    span.ColumnQueue.InteractionMode = BitmapQueue.PackageCollection.All;
                    // The first page shows the rows at once, before the row worker's first pass.
                    span.TraceGraphViewModel.FormatImage(span.ColumnQueue.FocusRightTime);
                    colorInstance.Add(collectorID, span);
                }
                return span;
            }
        }

        /// <summary>
        /// The host a host ID names in its trace; a collector ID alone names the trace's target.
        /// </summary>
        public IHost UncheckPane(ServerSet span, string host)
        {
            if (span == null)
                return null;
            string[] parts = host.Split(HostSeparator);
            return parts.Length > 1 && int.TryParse(parts[1], out int hostID) ? span.DetachBuilder(hostID) : span.TargetHost;
        }

        /// <summary>
        /// The summary view of a summary ID (the summary prefix and its unique ID); null when no
        /// such summary is kept.
        /// </summary>
        public MemoryDictionary QuoteBookmark(string id)
        {
            string prefix = DriveListSymbolDictionary.PublishGroup(645);
            if (string.IsNullOrEmpty(id) || !id.StartsWith(prefix))
                return null;
            string uniqueID = id.Substring(prefix.Length);
            ISummary summary = PublishGroup.FindSummaryByUniqueID(uniqueID);
            lock (summaries)
            {
                summaries.TryGetValue(uniqueID, out MemoryDictionary view);
                if (summary == null)
                {
                    summaries.Remove(uniqueID);
                    view?.Dispose();
                    return null;
                }
                if (view == null)
                {
                    view = new MemoryDictionary(PublishGroup, summary, DisplaySettings.GetDefaults(), GeneralSettings.GetDefaults(),
                        SummaryColDefs, Connection.License.EffectiveMode, true);
                    view.ColumnQueue.InteractionMode = BitmapQueue.PackageCollection.All;
                    summaries.Add(uniqueID, view);
                }
                return view;
            }
        }
    }
}
