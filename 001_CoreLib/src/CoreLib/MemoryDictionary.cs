/*
 * Keeps one row per collector and host for a single summary and keeps each row's trace statistics,
 * hop number and status current. Summary events add, update or remove rows and are passed on to
 * this class's own events. Stat refreshes are queued in stat_to_update and handled by a
 * long-running loop that GenerateEditor starts from the constructor: the loop sleeps for the
 * debounce wait, blocks on exitSignal, then runs ListNode, which recomputes MaxStatValue and
 * reapplies the current sort. If EnableVector has been called, row changes are also queued and
 * drained in batches on a caller-supplied scheduler, and a 0/1 flag keeps only one drain pending
 * at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace CoreLib
{
    /// <summary>
    /// All rows belong to the summary passed to the constructor; its configuration ID is cached in
    /// configurationID and replaced by NavigateControl.
    /// </summary>
    public class MemoryDictionary : XmlFileScope
    {
        /// <summary>
        /// Backing delegate for SearchBookmark, raised by ChangeNode after a sort has been applied
        /// to the rows.
        /// </summary>
        DatabaseInvoker menuToken;
        /// <summary>
        /// Pending stat refreshes keyed by row UniqueID. An entry under StatNoToken with a null
        /// value means "refresh every row". Because keys are unique, a row queued several times
        /// before the loop drains the dictionary is refreshed only once.
        /// </summary>
        readonly ConcurrentDictionary<string, BookmarkEventArgs> stat_to_update = new ConcurrentDictionary<string, BookmarkEventArgs>();
        /// <summary>
        /// A new GUID string for each instance, used only as the refresh-all key in stat_to_update.
        /// </summary>
        readonly string StatNoToken = Guid.NewGuid().ToString();
        /// <summary>
        /// Wakes the background loop. As an AutoResetEvent, several Set calls made before the loop
        /// waits release only one WaitOne, so a burst of requests produces one ListNode pass.
        /// Dispose also sets it so the loop can observe cancellation.
        /// </summary>
        readonly AutoResetEvent exitSignal = new AutoResetEvent(false);
        /// <summary>
        /// Before each wait, the loop sleeps this long unless instant trace-graph updates are on.
        /// With the default of 50 ms, requests made during the sleep are handled in the same pass.
        /// </summary>
        TimeSpan statUpdateDebounceWait = TimeSpan.FromMilliseconds( 50 );
        /// <summary>
        /// The rows. Every lookup, removal and sort in this class goes through this collection.
        /// </summary>
        readonly Utils.ProcessSymbolDictionary<BookmarkEventArgs> statsHubItems = new Utils.ProcessSymbolDictionary<BookmarkEventArgs>();
        string configurationID;
        TimeSpan internalCollectorDataExportInterval;
        /// <summary>
        /// Largest row Maximum found by the last ListNode pass that updated anything. ListNode
        /// compares each row against it to decide which rows to announce.
        /// </summary>
        public float MaxStatValue;
        PcitureDictionary circuitsUpdated;
        DockingPaneConverter summaryRenamed;
        ProjectInvoker outageChanged;
        /// <summary>
        /// Cancelled only in Dispose. It ends the background loop and cuts short a ListNode pass at
        /// the next row.
        /// </summary>
        CancellationTokenSource cancel = new CancellationTokenSource();
        Action<IConfigurationChangedArgs> configChanged;

        AddinManager addinManager;
        LicenseStatusMode effectiveMode;
        ColumnDef currentSort;
        bool currentSortAscending;
        ISummary summary;
        /// <summary>
        /// Set once by EnableVector. While it is null, FreeSelection schedules nothing and
        /// GenerateServer only enqueues.
        /// </summary>
        FunctionScope hubUpdater;
        VectorTree hubSummaryChange;
        ConcurrentQueue<NetworkFactory> summaryChangeQueue;
        Action hubUpdateDebounceEnd;
        /// <summary>
        /// 1 while an OrderConnection drain is scheduled or running, otherwise 0. It is changed
        /// only through Interlocked.CompareExchange.
        /// </summary>
        int isHubUpdating;
        /// <summary>
        /// Set by the first GenerateEditor call so that a second call throws instead of starting a
        /// second loop.
        /// </summary>
        bool hubUpdatesPendingForce;

        /// <summary>
        /// Fields are assigned before DisposeProcess runs because it reads summary and aware. For a
        /// new summary, DisposeProcess builds rows for the summary's existing hosts; it is async
        /// void, so the constructor continues without waiting for it.
        /// </summary>
        public MemoryDictionary(IPingServer collectors, ISummary summary, DisplaySettings settings, GeneralSettings generalSettings, BitmapTable colDefTable,
            LicenseStatusMode effectiveMode, bool isNewSummary = false)
            : base(collectors, settings, generalSettings)
        {
            aware = collectors;
            this.summary = summary;
            EffectiveMode = effectiveMode;
            configurationID = this.summary.ConfigurationID;
            ColDefs = colDefTable.NavigateControl();
            DefaultColDefs = colDefTable;

            if (isNewSummary)
            {
                DisposeProcess();
            }

            // The addin manager gets a back-reference to this instance and uses DeleteBitmap,
            // through its lv delegate, to look up a host's hop number.
            TgvmCollection = new AddinManager(collectors, this, true, EffectiveMode);
            TgvmCollection.lv = DeleteBitmap;
            TgvmCollection.AllocateFile += Raise;
            TgvmCollection.QuoteDrive += ListDevice;

            // Summary events are routed to handlers that add, update or remove rows and that raise
            // this class's events.
            summary.TraceHopEvent += ListVector;
            summary.HostNameResolved += CloseServer;
            summary.TargetHostChanged += FreeSelection;
            summary.SummaryChanged += IncreasePane;
            summary.SummaryRenamed += RegisterComponent;
            summary.CollectorConfigurationChanged += ProcessView;
            summary.CollectorStatusChanged += FindAction;

            // ColumnQueue view changes request a refresh of all rows through stat_to_update and
            // exitSignal; each handler applies its own mode conditions.
            ColumnQueue.UnregisterPlugin += ViewLine;
            ColumnQueue.NavigateControl += AddOutline;
            ColumnQueue.UncheckPane += ClearGroup;
            // The rows follow the summary's traces from the start.
            GenerateEditor();
        }

        /// <summary>
        /// A zero or negative value skips the debounce sleep in GenerateProject, leaving only the
        /// wait on exitSignal.
        /// </summary>
        public TimeSpan StatUpdateDebounceWait
        {
            get => statUpdateDebounceWait;
            set => statUpdateDebounceWait = value;
        }

        /// <summary>
        /// Subscription is lock-free. The accessor reads the field, combines, and publishes with
        /// CompareExchange. If another thread changed the field in between, the exchange fails and
        /// the loop retries from the newer value, so concurrent add and remove calls do not lose
        /// handlers.
        /// </summary>
        public event DatabaseInvoker SearchBookmark
        {
            add
            {
                DatabaseInvoker updated;
                DatabaseInvoker current = menuToken;
                do
                {
                    updated = current;
                    DatabaseInvoker desired = (DatabaseInvoker)Delegate.Combine(updated, value);
                    // CompareExchange returns the value it found. That value equals updated only
                    // when the swap succeeded.
                    current = Interlocked.CompareExchange(ref menuToken, desired, updated);
                } while (current != updated);
            }

            remove
            {
                DatabaseInvoker updated;
                DatabaseInvoker current = menuToken;
                do
                {
                    updated = current;
                    DatabaseInvoker desired = (DatabaseInvoker) Delegate.Remove( updated, value );
                    current = Interlocked.CompareExchange( ref menuToken, desired, updated );
                }
                while ( current != updated );
            }
        }

        /// <summary>
        /// Returns a read-only wrapper around what the collection's PublishGroup returns, so
        /// callers cannot add or remove rows through it.
        /// </summary>
        public ReadOnlyCollection<BookmarkEventArgs> IncreasePlugin()
        {
            return statsHubItems.PublishGroup().AsReadOnly();
        }

        /// <summary>
        /// The out value is the largest hop number among the rows; the result is whatever FindXmlFile
        /// reports.
        /// </summary>
        public bool ResolveBitmap( out int maxHostHopNumberPresentInAnyItem )
        {
            return statsHubItems.FindXmlFile( x => x.ln.Hop , out maxHostHopNumberPresentInAnyItem );
        }

        public bool HasItems
        {
            get
            {
                // True when the lookup finds any non-null row.
                return statsHubItems.QuoteBookmark( x => x != null ) != null;
            }
        }

        public bool HasSentinelRows
        {
            get
            {
                // The null-conditional access lets null entries count as rows without a sentinel
                // name.
                return statsHubItems.FindAssistant( ( x ) => (!String.IsNullOrEmpty(x?.ln.SentinelName)));
            }
        }

        public bool ClearIcon()
        {
            return summary.AnyRequireEntireDataAggregation();
        }

        public override string QuoteDrive()
        {
            return configurationID;
        }

        /// <summary>
        /// async void: errors other than cancellation are reported through Raise.
        /// </summary>
        public override async void NavigateControl(string configID)
        {
            try
            {
                configurationID = configID;
                await summary.SetConfigIDAsync(configID).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Raise(ex); }
        }

        public override TimeSpan AllocateFile()
        {
            return internalCollectorDataExportInterval;
        }

        public override void FindXmlFile(TimeSpan value)
        {
            internalCollectorDataExportInterval = value;
        }

        /// <summary>
        /// Same lock-free pattern as SearchBookmark. IncreasePane and ExitDockingPane raise this
        /// event, and EnableVector subscribes GenerateServer to it so that row changes reach the
        /// hub queue.
        /// </summary>
        public event PcitureDictionary DeleteVector
        {
            add
            {
                PcitureDictionary updated;
                PcitureDictionary current = circuitsUpdated;
                do
                {
                    updated = current;
                    PcitureDictionary desired = (PcitureDictionary)Delegate.Combine(updated, value);
                    current = Interlocked.CompareExchange(ref circuitsUpdated, desired, updated);
                } while (current != updated);
            }
            remove
            {
                PcitureDictionary updated;
                PcitureDictionary current = circuitsUpdated;
                do
                {
                    updated = current;
                    PcitureDictionary desired = (PcitureDictionary)Delegate.Remove(updated, value);
                    current = Interlocked.CompareExchange(ref circuitsUpdated, desired, updated);
                } while (current != updated);
            }
        }

        /// <summary>
        /// Raised by RegisterComponent with the old and new names when the summary is renamed.
        /// </summary>
        public event DockingPaneConverter SaveServer
        {
            add
            {
                DockingPaneConverter updated;
                DockingPaneConverter current = summaryRenamed;
                do
                {
                    updated = current;
                    DockingPaneConverter desired = (DockingPaneConverter)Delegate.Combine(updated, value);
                    current = Interlocked.CompareExchange(ref summaryRenamed, desired, updated);
                } while (current != updated);
            }
            remove
            {
                DockingPaneConverter updated;
                DockingPaneConverter current = summaryRenamed;
                do
                {
                    updated = current;
                    DockingPaneConverter desired = (DockingPaneConverter)Delegate.Remove(updated, value);
                    current = Interlocked.CompareExchange(ref summaryRenamed, desired, updated);
                } while (current != updated);
            }
        }

        /// <summary>
        /// Raised by FreeSelection for every target-host change, including changes for hosts that
        /// have no row.
        /// </summary>
        public event ProjectInvoker SaveTextFile
        {
            add
            {
                ProjectInvoker updated;
                ProjectInvoker current = outageChanged;
                do
                {
                    updated = current;
                    ProjectInvoker desired = (ProjectInvoker)Delegate.Combine(updated, value);
                    current = Interlocked.CompareExchange(ref outageChanged, desired, updated);
                } while (current != updated);
            }
            remove
            {
                ProjectInvoker updated;
                ProjectInvoker current = outageChanged;
                do
                {
                    updated = current;
                    ProjectInvoker desired = (ProjectInvoker)Delegate.Remove(updated, value);
                    current = Interlocked.CompareExchange(ref outageChanged, desired, updated);
                } while (current != updated);
            }
        }

        /// <summary>
        /// Raised by ProcessView after the rows for the changed collector have been updated.
        /// </summary>
        public event Action<IConfigurationChangedArgs> FormatImage
        {
            add
            {
                Action<IConfigurationChangedArgs> updated;
                Action<IConfigurationChangedArgs> current = configChanged;
                do
                {
                    updated = current;
                    Action<IConfigurationChangedArgs> desired = (Action<IConfigurationChangedArgs>)Delegate.Combine(updated, value);
                    current = Interlocked.CompareExchange(ref configChanged, desired, updated);
                } while (current != updated);
            }
            remove
            {
                Action<IConfigurationChangedArgs> updated;
                Action<IConfigurationChangedArgs> current = configChanged;
                do
                {
                    updated = current;
                    Action<IConfigurationChangedArgs> desired = (Action<IConfigurationChangedArgs>)Delegate.Remove(updated, value);
                    current = Interlocked.CompareExchange(ref configChanged, desired, updated);
                } while (current != updated);
            }
        }

        public override AddinManager TgvmCollection
        {
            get => addinManager;
            protected set => addinManager = value;
        }

        public LicenseStatusMode EffectiveMode { get => effectiveMode; private set => effectiveMode = value; }

        public ColumnDef CurrentSort { get => currentSort; private set => currentSort = value; }

        public bool CurrentSortAscending { get => currentSortAscending; private set => currentSortAscending = value; }

        public bool IsAllTargets { get => summary.IsAllTargets; }

        /// <summary>
        /// With no summary, the getter returns an empty string and the setter does nothing.
        /// </summary>
        public string Name { get => summary != null ? summary.Name : ""; set { if (summary != null) summary.Name = value; } }

        public string UniqueID { get => summary.UniqueID; }

        /// <summary>
        /// Writes the new IP address into the matching row and schedules a HostIPChanged change on
        /// the hub scheduler. The change is handed directly to hubSummaryChange inside the
        /// scheduled action, so it does not pass through summaryChangeQueue.
        /// </summary>
        void FreeSelection(ITargetHostChangedArgs targetHostChangedEventArgs)
        {
            NetworkFactory itemChange = new NetworkFactory() { Change = SummaryChangeType.HostIPChanged };
            BookmarkEventArgs targetItem = statsHubItems.QuoteBookmark(x => 
                (x.CollectorID == targetHostChangedEventArgs.CollectorID) && (x.lo.HostID == targetHostChangedEventArgs.HostID));
            if (targetItem != null)
            {
                targetItem.lo.IPAddress = targetHostChangedEventArgs.IPAddress;
                itemChange.TargetItem = targetItem;
                // Nothing is scheduled when EnableVector has not been called.
                hubUpdater?.Invoke(() => hubSummaryChange(itemChange));
            }
            outageChanged?.Invoke(targetHostChangedEventArgs);
        }

        /// <summary>
        /// The loop blocks on wait handles for its whole life, so it is started as LongRunning to
        /// get its own thread instead of holding a pool thread.
        /// </summary>
        public void GenerateEditor()
        {
            if (hubUpdatesPendingForce)
                throw new Exception(ViewTree.PublishGroup(2790));
            hubUpdatesPendingForce = true;
            Task.Factory.StartNew(GenerateProject, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// May be called once; a second call throws because hubUpdater is already set. The queue is
        /// created before GenerateServer is subscribed, because GenerateServer enqueues into it on
        /// the first DeleteVector event.
        /// </summary>
        public void EnableVector(FunctionScope hubUpdater, VectorTree hubSummaryChange, Action initialDataDumpComplete)
        {
            if (this.hubUpdater != null) throw new Exception(ViewTree.PublishGroup(2853));
            this.hubUpdater = hubUpdater;
            this.hubSummaryChange = hubSummaryChange;
            this.hubUpdateDebounceEnd = initialDataDumpComplete;
            summaryChangeQueue = new ConcurrentQueue<NetworkFactory>();
            DeleteVector += GenerateServer;
        }

        /// <summary>
        /// Only the caller that switches isHubUpdating from 0 to 1 schedules OrderConnection. Other
        /// callers just leave their change in the queue for the drain that is already pending. A
        /// null argument is used by OrderConnection to reschedule without enqueuing anything.
        /// </summary>
        void GenerateServer(NetworkFactory summaryItemChange)
        {
            if (summaryItemChange != null)
            {
                summaryChangeQueue.Enqueue(summaryItemChange);
            }
            if (hubUpdater != null)
            {
                if (Interlocked.CompareExchange(ref isHubUpdating, 1, 0) == 0)
                {
                    hubUpdater?.Invoke(OrderConnection);
                }
            }
        }

        /// <summary>
        /// async void helper used by the constructor; any error from SelectMenuItem is passed to
        /// Raise rather than thrown.
        /// </summary>
        async void DisposeProcess()
        {
            try { await SelectMenuItem().ConfigureAwait(false); } catch (Exception ex) { Raise(ex); }
        }

        /// <summary>
        /// Returns 0 when the host has no row or its hop is unset. ClearRegistry still throws for
        /// an empty configuration ID or host ID 0.
        /// </summary>
        int DeleteBitmap(IHost host, string configID)
        {
            BookmarkEventArgs item = ClearRegistry(configID, host.HostID);
            return item?.ln?.Hop ?? 0;
        }

        /// <summary>
        /// Once no time graphs remain, Fixed mode switches to Live, and TimeGraph mode turns live
        /// scrolling on. Other modes are left unchanged.
        /// </summary>
        void ListDevice(StoreFactory e)
        {
            if (!TgvmCollection.HasTimeGraphs)
            {
                if (ColumnQueue.InteractionMode == BitmapQueue.PackageCollection.Fixed)
                {
                    ColumnQueue.InteractionMode = BitmapQueue.PackageCollection.Live;
                }
                else if (ColumnQueue.InteractionMode == BitmapQueue.PackageCollection.TimeGraph)
                {
                    ColumnQueue.IsLiveScrolling = true;
                }
            }
        }

        /// <summary>
        /// Hosts are awaited one after another. The first exception ends the loop, is passed to
        /// Raise, and the remaining hosts get no row.
        /// </summary>
        public async Task SelectMenuItem()
        {
            try
            {
                foreach (ISummaryItem collectorStatus in summary.Hosts)
                    await EnableReference( collectorStatus.CollectorID, collectorStatus.HostID ).ConfigureAwait( false );
            }
            catch (Exception ex) { Raise(ex); }
        }

        void ProcessView(IConfigurationChangedArgs e)
        {
            // Only rows whose ConfigName differs are changed and announced, so repeating the same
            // event produces no HostUpdated changes.
            foreach (BookmarkEventArgs item in statsHubItems.ClearMenuItem( x => x.CollectorID == e.CollectorID && x.ln.ConfigName != e.ConfigurationName ))
            {
                item.ln.ConfigName = e.ConfigurationName;
                ExitDockingPane( item );
            }
            // Raised even when no row matched.
            configChanged?.Invoke( e );
        }

        void FindAction(ICollectorStatusEventArgs e)
        {
            // Only rows whose status differs from the new status are updated and announced as
            // HostUpdated.
            foreach (BookmarkEventArgs item in statsHubItems.ClearMenuItem(x => x.CollectorID == e.CollectorID && x.ln.CollectorStatus != e.NewStatus))
            {
                item.ln.CollectorStatus = e.NewStatus;
                ExitDockingPane(item);
            }
        }

        void RegisterComponent(string oldname, string newname)
        {
            summaryRenamed?.Invoke(oldname, newname);
        }

        /// <summary>
        /// Passing a null stat makes RemoveDeployment refresh only the host-derived part of the
        /// row, with hop 0. HostUpdated is raised only if that reports a change.
        /// </summary>
        void CloseServer(IHostNameResolutionArgs hostNameResolutionArgs)
        {
            BookmarkEventArgs item = ClearRegistry(hostNameResolutionArgs.CollectorID, hostNameResolutionArgs.HostID);
            if (item != null) RemoveDeployment(item, null);
        }

        /// <summary>
        /// async void handler, so exceptions go to Raise. Every row collected in changedItems is
        /// reported with the event's own change type.
        /// </summary>
        async void IncreasePane(ISummaryChangedEventArgs e)
        {
            try
            {
                List<BookmarkEventArgs> changedItems = new List<BookmarkEventArgs>();

                switch (e.ChangeType)
                {
                    case SummaryChangeType.HostAdded:
                        // Adds whatever EnableReference returns for the new host, including null
                        // when the collector is not found.
                        changedItems.Add(await EnableReference(e.CollectorID, e.HostID)
                            .ConfigureAwait(false));
                        break;
                    case SummaryChangeType.HostRemoved:
                        // Matching rows are removed from the collection without closing their
                        // collector.
                        statsHubItems.PublishGroup().ForEach(x =>
                        {
                            if (x.lo.HostID == e.HostID && x.CollectorID == e.CollectorID)
                            {
                                NavigateDisk(x, false);
                                changedItems.Add(x);
                            }
                        });
                        break;
                    default:
                        // A positive host ID selects the single matching row. Otherwise, a
                        // non-empty collector ID selects all of that collector's rows. When
                        // neither applies, nothing is reported.
                        if (e.HostID > 0)
                        {
                            var item = statsHubItems.QuoteBookmark(x => x.lo.HostID == e.HostID && x.CollectorID == e.CollectorID);
                            if (item != null)
                            {
                                changedItems.Add(item);
                            }
                        }
                        else if (!string.IsNullOrEmpty(e.CollectorID))
                        {
                            changedItems = statsHubItems.ClearMenuItem(x => x.CollectorID == e.CollectorID);
                        }
                        break;
                }

                // The subscriber list is checked once. If it is null, no row is reported.
                if (circuitsUpdated != null)
                {
                    foreach (BookmarkEventArgs changedItem in changedItems)
                        circuitsUpdated?.Invoke(new NetworkFactory { TargetItem = changedItem, Change = e.ChangeType });
                }
            }
            catch (Exception ex) { Raise(ex); }
        }

        /// <summary>
        /// Cancellation is ignored, but other exceptions propagate to the caller instead of going
        /// to Raise.
        /// </summary>
        public void AttachReference(string configID)
        {
            try { summary.RemoveAllHostsFromSession(configID); }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Only asks the summary to remove the host; the row is not touched here. A null item does
        /// nothing.
        /// </summary>
        public void SplitPage(BookmarkEventArgs item)
        {
            if (item != null) summary.RemoveHost(item.CollectorID, item.lo.HostID);
        }

        /// <summary>
        /// With alsoStopCollector false, which is what every caller here passes, only the row is
        /// removed and its collector keeps running.
        /// </summary>
        void NavigateDisk(BookmarkEventArgs item, bool alsoStopCollector)
        {
            if (alsoStopCollector) item.Collector.Close(false);
            statsHubItems.UncheckPane(item);
        }

        void ViewLine()
        {
            // A refresh of every row is requested in All and Fixed modes, and in TimeGraph or Live
            // mode only while live scrolling is off. For example, in Live mode with live scrolling
            // on, nothing is queued here.
            if (ColumnQueue.InteractionMode == BitmapQueue.PackageCollection.All ||
                ColumnQueue.InteractionMode == BitmapQueue.PackageCollection.Fixed ||
                ((ColumnQueue.InteractionMode == BitmapQueue.PackageCollection.TimeGraph || ColumnQueue.InteractionMode == BitmapQueue.PackageCollection.Live)
                    && !ColumnQueue.IsLiveScrolling))
            {
                stat_to_update.TryAdd(StatNoToken, null);
                exitSignal.Set();

            }
        }

        void AddOutline()
        {
            // Unconditionally requests a refresh of all rows.
            stat_to_update.TryAdd(StatNoToken, null);
            exitSignal.Set();
        }

        void ClearGroup()
        {
            // Requests a refresh of all rows only while live scrolling is on.
            if (ColumnQueue.IsLiveScrolling)
            {
                stat_to_update.TryAdd(StatNoToken, null);
                exitSignal.Set();
            }
        }

        /// <summary>
        /// Ignores events with host ID 0, because ClearRegistry rejects that ID. Keeps
        /// ColumnQueue.MostRecentTrace at the newest trace date seen.
        /// </summary>
        void ListVector(ITraceEventArgs summaryTraceHopEventArgs)
        {
            if (summaryTraceHopEventArgs.HostID != 0)
            {
                var item = ClearRegistry(summaryTraceHopEventArgs.CollectorID, summaryTraceHopEventArgs.HostID);
                if (item != null)
                {
                    if (ColumnQueue.MostRecentTrace < summaryTraceHopEventArgs.TraceDate)
                        ColumnQueue.MostRecentTrace = summaryTraceHopEventArgs.TraceDate;
                    // With instant updates on, only this row is queued. Otherwise nothing is
                    // queued here, and the row's stats wait for the next refresh of all rows.
                    if (ColumnQueue.InstantTraceGraphHostUpdates)
                    {
                        stat_to_update.TryAdd(item.UniqueID, item);
                        exitSignal.Set();
                    }
                    // The event is passed to the addin manager whenever a matching row exists,
                    // whether or not a refresh was queued.
                    TgvmCollection.ListDevice(summaryTraceHopEventArgs, true);
                }
            }
        }

        /// <summary>
        /// Creates a trace on a sentinel, fetches the new collector, and adds a row for its target
        /// host and registers the host with the summary. Any failure is passed to Raise and the
        /// method returns null.
        /// </summary>
        public async Task<ICollector> ViewPackage(string configID, string traceText, TimeSpan tracesMaxAge, long resolverWaitCircuitTimeoutMs )
        {
            try
            {
                var newCollectorId = await aware.CreateNewTraceOnSentinel(traceText, configID, tracesMaxAge, resolverWaitCircuitTimeoutMs, false).ConfigureAwait(false);
                var newCollector = await aware.GetCollectorByIDAsync(newCollectorId).ConfigureAwait(false);
                await FindPartition(newCollector.CollectorID, newCollector.TargetHost.HostID).ConfigureAwait(false);
                return newCollector;

            }
            catch (Exception ex) { Raise(ex); return null; }
        }

        /// <summary>
        /// Same sequence as ViewPackage, but the trace is created for an explicit target IP address
        /// and host name.
        /// </summary>
        public async Task<ICollector> UpdateBuilder(string configID, string traceText, IPAddress targetIP, string targetHostName, TimeSpan collectorTraceMaxAge, bool saveTrace = true)
        {
            try
            {
                var newCollectorId = await aware.CreateNewTraceAsync(configID, targetIP, traceText, targetHostName, collectorTraceMaxAge, null, saveTrace).ConfigureAwait(false);
                var newCollector = await aware.GetCollectorByIDAsync(newCollectorId).ConfigureAwait(false);
                await FindPartition(newCollector.CollectorID, newCollector.TargetHost.HostID).ConfigureAwait(false);
                return newCollector;
            }
            catch (Exception ex) { Raise(ex); return null; }
        }

        /// <summary>
        /// The host is added to the summary only when a row was produced, so a missing collector
        /// leaves the summary unchanged. Exceptions go to Raise and the method returns null.
        /// </summary>
        public async Task<BookmarkEventArgs> FindPartition(string configID, int IPId)
        {
            try
            {
                var result = await EnableReference(configID, IPId).ConfigureAwait(false);
                if (result != null)
                    summary.AddHost(configID, IPId);
                return result;

            }
            catch (Exception ex) { Raise(ex); return null; }
        }

        /// <summary>
        /// Returns null when no collector has this ID. The host is looked up by IPId, and a null
        /// host is resolved to the target host by the overload.
        /// </summary>
        async Task<BookmarkEventArgs> EnableReference(string configID, int IPId)
        {
            BookmarkEventArgs newUid = null;
            var collector = await aware.GetCollectorByIDAsync(configID).ConfigureAwait(false);
            if (collector != null)
            {
                var host = collector.GetHost(IPId);
                newUid = EnableReference(collector, host);
            }
            return newUid;
        }

        /// <summary>
        /// With a null host, the collector's target host is used and the row is marked as the
        /// target host. Otherwise, the row is marked as the target host only when host is the same
        /// object as TargetHost, because == on an interface type compares references.
        /// </summary>
        BookmarkEventArgs EnableReference(ICollector collector, IHost host)
        {
            BookmarkEventArgs uid = null;
            if (collector != null)
            {
                bool isTargetHost = false;

                if (host == null)
                {
                    host = collector.TargetHost;
                    isTargetHost = true;
                }
                else
                {
                    isTargetHost = (collector.TargetHost == host);
                }

                if (host != null)
                {
                    // These checks keep rows from being created under an empty collector ID or
                    // host ID 0, which ClearRegistry would later reject.
                    if (string.IsNullOrEmpty(collector.CollectorID)) throw new Exception( ViewTree.PublishGroup( 2928 ) );
                    if (host.HostID == 0) throw new Exception(ViewTree.PublishGroup(3023));
                    
                    string collectorId = collector.GetConfigurationName();
                    var status = collector.GetStatus();
                    var sentinelName = collector.GetSentinelName();
                    // The lookup matches on session ID and host ID and is given a factory that
                    // builds exactly one new row. The first element of the result becomes the
                    // return value.
                    var item = statsHubItems.NavigateControl(x => x.SessionID == collector.SessionID && x.lo.HostID == host.HostID,
                                                             () => new BookmarkEventArgs[] { new BookmarkEventArgs(host, collector, isTargetHost, collectorId, status, sentinelName) }.AsEnumerable());
                    uid = item.FirstOrDefault();
                    // Moves MostRecentTrace forward to the end of the collector's data when that
                    // is later; it never moves it back.
                    if (ColumnQueue.MostRecentTrace < collector.GetDataTemporals().End) ColumnQueue.MostRecentTrace = collector.GetDataTemporals().End;
                }
            }
            return uid;
        }

        public void OrderFunction(BookmarkEventArgs item) { item.Collector.Start(); }
        public void AttachMemory(BookmarkEventArgs item) { item.Collector.Pause(); }
        /// <summary>
        /// Closes the collector and passes the row's lo value to the addin manager. The row stays
        /// in the collection.
        /// </summary>
        public void QuoteVector(BookmarkEventArgs item) { item.Collector.Close(false); TgvmCollection.GenerateServer(item.lo); }

        public bool JoinMenuItem(string configID)
        {
            // True when any row belongs to a collector with this ID.
            return statsHubItems.FindAssistant(x => x.CollectorID == configID);
        }

        /// <summary>
        /// Unlike ToggleStream and AllocateMethod, a missing row here is an error, not a no-op.
        /// </summary>
        public CommandDictionary DisconnectDatabase(int hostID, string configID)
        {
            var item = ClearRegistry(configID, hostID);
            if (item != null)
                return DisconnectDatabase(item);
            else
                throw new Exception(ViewTree.PublishGroup(3108));
        }

        /// <summary>
        /// Does nothing when there is no row. ClearRegistry still throws for an empty collector ID
        /// or host ID 0.
        /// </summary>
        public void ToggleStream(ICollector collector, IHost host)
        {
            var item = ClearRegistry(collector.CollectorID, host.HostID);
            item?.Collector.ReResolveDnsName(host.HostID);
        }

        public void AllocateMethod(ICollector collector, IHost host, string name)
        {
            var item = ClearRegistry(collector.CollectorID, host.HostID);
            item?.Collector.RenameHost(host.HostID, name);
        }

        public CommandDictionary DisconnectDatabase(BookmarkEventArgs item)
        {
            return DisconnectDatabase(item.Collector, item.lo);
        }

        /// <summary>
        /// The addin manager builds the trace. Its time bounds are then taken from the trace's own
        /// collector: data End becomes MostRecentTime and data Start becomes OldestPossibleTime.
        /// </summary>
        public CommandDictionary DisconnectDatabase(ICollector collector, IHost host)
        {
            CommandDictionary trace = TgvmCollection.FormatImage(host, collector.CollectorID);
            var temporals = trace.Collector.GetDataTemporals();
            trace.MostRecentTime = temporals.End;
            trace.OldestPossibleTime = temporals.Start;
            return trace;
        }

        /// <summary>
        /// Rejects an empty collector ID and host ID 0 before searching. An
        /// InvalidOperationException from the lookup is rethrown with the collector and host IDs in
        /// the message and the original exception as its inner exception.
        /// </summary>
        public BookmarkEventArgs ClearRegistry(string collectorId, int hostId)
        {
            if (String.IsNullOrEmpty(collectorId)) throw new Exception(ViewTree.PublishGroup(3139));
            if (hostId == 0) throw new Exception(ViewTree.PublishGroup( 3256 ) );
            try
            {
                return statsHubItems.QuoteBookmark(x => x.CollectorID == collectorId && x.lo.HostID == hostId);
            }
            catch (InvalidOperationException ex)
            {
                throw new Exception(string.Format(ViewTree.PublishGroup(3351), collectorId, hostId), ex);
            }
        }

        public override void Dispose()
        {
            // Cancellation comes before Set, so the woken loop sees the cancellation and returns
            // instead of running another ListNode pass.
            cancel.Cancel();
            exitSignal.Set();
            summary.TraceHopEvent -= ListVector;
            summary.HostNameResolved -= CloseServer;
            summary.SummaryChanged -= IncreasePane;
            summary.TargetHostChanged -= FreeSelection;
            summary.SummaryRenamed -= RegisterComponent;
            summary.CollectorConfigurationChanged -= ProcessView;
            ColumnQueue.UnregisterPlugin -= ViewLine;
            ColumnQueue.NavigateControl -= AddOutline;
            ColumnQueue.UncheckPane -= ClearGroup;
            if (summaryChangeQueue != null)
                DeleteVector -= GenerateServer;
            // The summary is disposed only when SymbolList.PublishGroup returns non-null for it.
            if (SymbolList.PublishGroup(summary) != null)
                summary.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Applies only to summaries covering all targets. It drops rows whose status is Closed,
        /// then adds a target-host row for each running collector that has no row yet.
        /// </summary>
        public void DeleteEditor()
        {
            if (IsAllTargets)
            {
                statsHubItems.ClearMenuItem(x => x.ln.CollectorStatus == CollectorStatus.Closed).ForEach(NavigateBitmap);
                // add collectors to Hub
                var collectorIDs = aware.GetRunningCollectorsIDs();
                for (int i = 0; i < collectorIDs.Length; ++i)
                {
                    string configID = collectorIDs[i];
                    if (statsHubItems.QuoteBookmark(x => x.Collector.CollectorID == configID) == null)
                    {
                        var collector = aware.GetCollectorByID(configID);
                        if (collector != null)
                        {
                            var uid = EnableReference(collector, collector.TargetHost);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the refresh of all rows synchronously on the caller's thread. RemoveFunction
        /// instead leaves that work to the background loop.
        /// </summary>
        public void RegisterCondition()
        {
            stat_to_update.TryAdd(StatNoToken, null);
            ListNode();
        }

        public void RemoveFunction()
        {
            stat_to_update.TryAdd(StatNoToken, null);
            exitSignal.Set();
        }

        /// <summary>
        /// Drains stat_to_update into a list of rows, queries each row's stats for the focus
        /// window, and updates the rows. It then recomputes MaxStatValue, announces rows that
        /// report a change against it, and reapplies the current sort.
        /// </summary>
        public void ListNode()
        {
            List<BookmarkEventArgs> resolvedItemsToUpdate = new List<BookmarkEventArgs>();
            foreach (var kvp in stat_to_update)
            {
                BookmarkEventArgs item;
                // If the refresh-all key is present, the first iteration removes it, takes every
                // row and clears the dictionary. For example, with {A, StatNoToken} all rows are
                // refreshed, not just A. With {A, B}, each iteration removes only its own key.
                if (stat_to_update.TryRemove(StatNoToken, out item))
                {
                    resolvedItemsToUpdate = statsHubItems.PublishGroup();
                    stat_to_update.Clear();
                    break;
                }
                else if (stat_to_update.TryRemove(kvp.Key, out item))
                {
                    resolvedItemsToUpdate.Add(item);
                }
            }
            foreach (var item in resolvedItemsToUpdate)
            {
                DateTime leftTime = ColumnQueue.FocusLeftTime;
                DateTime rightTime = ColumnQueue.FocusRightTime;
                // In All mode, the window is opened back to DateTime.MinValue so that stats cover
                // all data up to the focus right edge.
                if (ColumnQueue.InteractionMode == BitmapQueue.PackageCollection.All)
                {
                    leftTime = DateTime.MinValue;
                }
                var collector = item.Collector;
                using (var statsCollection = collector.GetTraceStatsByHostIDs(new int[] { item.lo.HostID }, leftTime, rightTime, ColDefs.StatDefs.GetStatDefIDs()))
                {
                    // A row is updated only when stats came back, its collector is not Closed, and
                    // there is exactly one stat. The stat definitions are attached first so
                    // RemoveDeployment can read the hop number from them.
                    if (statsCollection == null || collector.GetStatus() != CollectorStatus.Closed)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            // Stopping here leaves the remaining rows, MaxStatValue and the sort
                            // untouched.
                            return;
                        }
                        if (statsCollection != null && statsCollection.Stats?.Length == 1)
                        {
                            statsCollection.SetStatDefs(ColDefs.StatDefs);
                            RemoveDeployment(item, statsCollection.Stats[0]);
                        }
                    }
                }
            }
            // Skipped when nothing was drained, so an empty wake-up neither raises events nor
            // re-sorts.
            if (resolvedItemsToUpdate.Any())
            {
                var maxMax = statsHubItems.ResolveBitmap((x) => x.ln.Maximum);
                if (maxMax != MaxStatValue)
                {
                    MaxStatValue = maxMax;
                }
                // Rows for which the ln.UncheckPane test against the new maximum returns true are
                // announced as HostUpdated.
                statsHubItems.ClearMenuItem(x => x.ln.UncheckPane(MaxStatValue)).ForEach(DeployProject);
                DisableDrive();
            }
        }

        void GenerateProject()
        {
            Utils.TemplateStackSymbolDictionary.PublishGroup(ViewTree.PublishGroup(3466));
            // This handle is never set, so WaitOne on it always times out and acts as a sleep.
            var sleepEventHandle = new ManualResetEvent(false);
            while (!cancel.IsCancellationRequested)
            {
                if (StatUpdateDebounceWait.Ticks > 0)
                {
                    if (!ColumnQueue.InstantTraceGraphHostUpdates)
                    {
                        // The sleep comes before waiting for the signal, so consecutive passes are
                        // at least the debounce wait apart, and requests made during it share one
                        // pass.
                        sleepEventHandle.WaitOne(StatUpdateDebounceWait);
                    }
                }
                exitSignal.WaitOne();
                // Checked again after waking because Dispose sets exitSignal only to unblock this
                // wait.
                if (cancel.IsCancellationRequested)
                    return;
                ListNode();
            }
        }

        void ExitDockingPane(BookmarkEventArgs item)
        {
            circuitsUpdated?.Invoke(new NetworkFactory() { TargetItem = item, Change = SummaryChangeType.HostUpdated });
        }

        /// <summary>
        /// The hop number comes from the stat's HostHopNumber, or is 0 without a stat. Hop is
        /// written only when a stat is given, and HostUpdated is raised only if the host part or
        /// the stat part reports a change.
        /// </summary>
        public void RemoveDeployment(BookmarkEventArgs item, IRouteHostStat stat)
        {
            bool changedStatDefs = false;
            bool changedResolvedHost = false;
            var uidStat = item.ln;
            ushort newHostHopNumber = (ushort)(stat?.StatDefs?.HostHopNumber[stat, 0] ?? 0);
            if (item.lo != null)
                changedResolvedHost = uidStat.PublishGroup(newHostHopNumber, item.lo.HostID != 0, item.lo);
            if (stat != null)
            {
                changedStatDefs = uidStat.FindXmlFile(stat);
                uidStat.Hop = newHostHopNumber;
            }
            if (changedStatDefs || changedResolvedHost)
            {
                ExitDockingPane(item);
            }
        }

        /// <summary>
        /// Reapplies the last sort. Before any ChangeNode call, CurrentSort is null and nothing
        /// happens.
        /// </summary>
        public void DisableDrive()
        {
            if (CurrentSort != null)
            {
                ChangeNode(CurrentSort, CurrentSortAscending);
            }
        }

        /// <summary>
        /// The comparer list starts with sortField, then up to three named columns, each skipped
        /// when missing or equal to sortField, and ends with NodeSite. For example, if sortField is
        /// the second named column, the order is sortField, first named column, third named column,
        /// NodeSite.
        /// </summary>
        public void ChangeNode(ColumnDef sortField, bool ascending)
        {
            if (DirectoryInvoker.PublishGroup(sortField) != null)
            {
                CurrentSort = new BookmarkEditor();
            }
            else
            {
                CurrentSort = sortField;
            }
            CurrentSortAscending = ascending;
            if (CurrentSort != null)
            {
                var sortNames = new List<string> { 
                    ViewTree.PublishGroup( 1977 ),
                    ViewTree.PublishGroup( 3519 ),
                    ViewTree.PublishGroup( 3524 )
                };
                var sorts = new List<IComparer<DirectoryStack>> { (IComparer<DirectoryStack>)sortField };
                foreach (string sortName in sortNames)
                {
                    ColumnDef sort = ColDefs.AllocateFile(sortName);
                    if (sort != null && sortField != sort)
                    {
                        sorts.Add((IComparer<DirectoryStack>)sort);
                    }
                }
                sorts.Add((IComparer<DirectoryStack>)new NodeSite());
                // SearchBookmark listeners are notified only when applying the sort reports true.
                if (statsHubItems.IncreasePlugin(new AssistantOptions(sorts, ascending)))
                {
                    menuToken?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Largest Maximum across the target hosts of all rows within the focus window. Rows
        /// without stats and NaN values are skipped, and the result is 0 when there is nothing to
        /// compare.
        /// </summary>
        public float DeleteFile()
        {
            float maxRTT = 0;
            foreach (BookmarkEventArgs item in IncreasePlugin())
            {
                var statsCollection = item.Collector.GetTraceStatsByHostIDs(new int[] { item.Collector.TargetHost.HostID }, ColumnQueue.FocusLeftTime, ColumnQueue.FocusRightTime, ColDefs.StatDefs.GetStatDefIDs());
                if (statsCollection != null)
                {
                    statsCollection.SetStatDefs(ColDefs.StatDefs);
                }
                if (statsCollection == null)
                    continue;
                IRouteHostStat finalStat = statsCollection.Stats[0];
                if (!float.IsNaN(finalStat.StatDefs.Maximum[finalStat, 0]))
                    maxRTT = Math.Max(finalStat.StatDefs.Maximum[finalStat, 0], maxRTT);
            }
            return maxRTT;
        }

        /// <summary>
        /// Three label/value pairs: the summary name, the row count, and the focus window with both
        /// ends converted to local time.
        /// </summary>
        public List<List<string>> ToggleIcon()
        {
            return new List<List<string>> {
                                    new List<string> { ViewTree.PublishGroup( 3545 ), Name},
                                    new List<string> {  ViewTree.PublishGroup( 3562 ), IncreasePlugin().Count.ToString( ) },
                                    new List<string> {  ViewTree.PublishGroup( 3589 ), ColumnQueue.FocusLeftTime.ToLocalTime().ToString(ViewTree.PublishGroup( 1898 )) + ViewTree.PublishGroup( 1901 ) + ColumnQueue.FocusRightTime.ToLocalTime().ToString(ViewTree.PublishGroup( 1898 ))}
                                };

        }

        public IEnumerable<ICollector> UncheckMenu()
        {
            // Collectors whose current status is anything other than the enum's default value.
            return statsHubItems.ClearMenuItem(x => x.Collector.GetStatus() != default(CollectorStatus)).Select(x => x.Collector);
        }

        /// <summary>
        /// Matches by substring, first against target host names and then against IP address text,
        /// and returns the first match found. For example, "10.0" would match the IP address
        /// 10.0.0.5. When neither matches, collector is null and the result is false.
        /// </summary>
        public override bool PublishGroup( string instanceID, out ICollector collector )
        {
            var collectorByHostname = statsHubItems.QuoteBookmark( x => x.Collector.TargetHost.HostName.Contains( instanceID ) );
            collector = collectorByHostname?.Collector;
            if ( collector != null )
            {
                return true;
            }

            var collectorByIp = statsHubItems.QuoteBookmark( bookmarkEventArgs => bookmarkEventArgs.Collector.TargetHost.IPAddress.ToString( ).Contains( instanceID ) );
            collector = collectorByIp?.Collector;
            if ( collector != null )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs on the hub scheduler. It hands every queued change to hubSummaryChange, then calls
        /// the completion action and clears isHubUpdating.
        /// </summary>
        void OrderConnection()
        {
            while (summaryChangeQueue.Any())
            {
                NetworkFactory summaryItemChange;
                if (summaryChangeQueue.TryDequeue(out summaryItemChange))
                {
                    hubSummaryChange(summaryItemChange);
                }
            }
            hubUpdateDebounceEnd();
            int value = Interlocked.CompareExchange(ref isHubUpdating, 0, 1);
            // A change enqueued after the drain loop ended but before the flag was cleared would
            // otherwise sit in the queue. GenerateServer(null) schedules another drain for it.
            if (summaryChangeQueue.Any())
            {
                GenerateServer(null);
            }
        }

        void NavigateBitmap(BookmarkEventArgs item)
        {
            // Removes the row without closing its collector; used by DeleteEditor for rows that
            // are already Closed.
            NavigateDisk(item, false);
        }

        bool BuildClient(BookmarkEventArgs item)
        {
            // The same test against MaxStatValue that ListNode applies to every row after updating
            // the maximum.
            return item.ln.UncheckPane(MaxStatValue);
        }

        void DeployProject(BookmarkEventArgs item)
        {
            ExitDockingPane(item);
        }

        /// <summary>
        /// Receives an action that the caller is expected to run on its render queue;
        /// GenerateServer and FreeSelection pass their hub work through it.
        /// </summary>
        public delegate void FunctionScope(Action scheduleActionInRenderQueue);
        public delegate void PcitureDictionary(NetworkFactory itemChange);
        public delegate void VectorTree(NetworkFactory summaryItemChange);
    }
}
