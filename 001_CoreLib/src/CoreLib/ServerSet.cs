/*
 * Manages a trace session around one bound collector at a time, relaying the collector's events to
 * a trace-graph view model, a time-graph collection and the shared ColumnQueue, and re-raising
 * them as its own events. A collector is attached through TestStore, either directly or after
 * ViewPackage, DisposeBuilder or UncheckToolbox creates or prepares one. TestStore subscribes a
 * fixed set of handlers, and UnregisterPane detaches that same set before clearing the reference.
 * The configuration ID, trace interval and persistence mode are also kept in fields, so values set
 * before binding are applied or read back once a collector arrives. Export, statistics and host
 * lookups forward to the collector, with the ping server used for creation and PP2 export.
 */
using Jint;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
namespace CoreLib
{
    public class ServerSet : XmlFileScope
    {
        public ILicenseService colorInstance;
        ServerSet.ImageFactory visibleChanged;
        DiskFactory hostNameChanged;
        CommandHelper statusChanged;
        Action<string> uiNotice;
        ProjectInvoker targetHostChanged;
        AspectConverter traceHop;
        Action<Seldevel.Controller.IConfigurationChangedArgs> configurationChanged;
        StreamDesigner traceIntervalChanged;
        Action collectorBound;
        AddinManager tgvmCollection;
        /// <summary>
        /// Persistence mode requested while no collector is bound; TestStore applies it to the
        /// collector and then clears it.
        /// </summary>
        Seldevel.Persistence.SessionPersistenceMode? pendingPersistenceMode;
        /// <summary>
        /// Live-scrolling state saved when the view is hidden, so it can be turned back on when the
        /// view becomes visible again.
        /// </summary>
        bool wasLiveScrolling;
        bool isVisible = true;
        BuilderContext uiThreadRunner;
        Seldevel.Controller.ICollector collector;
        Action<Seldevel.Persistence.SessionPersistenceMode> persistenceModeChanged;
        /// <summary>
        /// Local copy of the trace interval. It starts from the ping server's default, is replaced
        /// by the collector's value on binding, and is updated when the collector raises an
        /// interval change.
        /// </summary>
        TimeSpan traceInterval;
        Seldevel.Persistence.SessionPersistenceMode? cachedPersistentMode;
        /// <summary>
        /// Local configuration ID, kept even with no collector so that UncheckToolbox can push it
        /// onto an uninitialized collector.
        /// </summary>
        string configurationID;
        QueueList traceGraphViewModel;
        Action<Seldevel.Model.IHost> targetHostRenamed;
        /// <summary>
        /// Wires the trace-graph view model's host lookups and error callback to this object. It
        /// builds the time-graph collection with the license's current effective mode, and hooks
        /// ColumnQueue so that ViewLine runs on its UnregisterPlugin event; Dispose removes that
        /// hook.
        /// </summary>
        public ServerSet(Seldevel.Controller.IPingServer pingServer, ILicenseService licenseService, DisplaySettings displaySettings, GeneralSettings generalSettings, BitmapTable defaultColDefs, BuilderContext threadRunner) : base(pingServer, displaySettings, generalSettings)
        {
            UIThreadRunner = threadRunner;
            aware = pingServer;
            this.colorInstance = licenseService;
            // ColDefs receives the result of NavigateControl on the defaults, while DefaultColDefs
            // keeps the passed instance itself.
            ColDefs = defaultColDefs.NavigateControl();
            DefaultColDefs = defaultColDefs;
            TraceGraphViewModel = new QueueList(this, defaultColDefs, null, 1f);
            TraceGraphViewModel.GetTargetHost = AllocateXmlFile;
            TraceGraphViewModel.HostHasTimegraph = ListWindow;
            TraceGraphViewModel.NavigateControl += EditAssembly;
            TgvmCollection = new AddinManager(aware, this, false, this.colorInstance.GetCurrent().EffectiveMode);
            TgvmCollection.AllocateFile += TestProject;
            TgvmCollection.QuoteDrive += ListDevice;
            TgvmCollection.lv = DeleteBitmap;
            ColumnQueue.UnregisterPlugin += ViewLine;
            traceInterval = aware.GetDefaultTraceInterval();
        }
        /// <summary>
        /// Each event here uses a lock-free accessor: it reads the current delegate, builds the
        /// combined or removed list, and swaps it in with CompareExchange only if no other thread
        /// changed the field meanwhile, retrying otherwise. The events declared below follow the
        /// same pattern over their own backing fields.
        /// </summary>
        public event ImageFactory HidePath {
            add {
                ImageFactory a = visibleChanged, b;
                do {
                    b = a;
                    var c = Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<ImageFactory>(ref visibleChanged, (ImageFactory)c, b);
                } while (a != b);
            }
            remove {
                ImageFactory a = visibleChanged, b;
                do {
                    b = a;
                    var c = Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<ImageFactory>(ref visibleChanged, (ImageFactory)c, b);
                } while (a != b);
            }
        }
        public event DiskFactory ReduceTreeNode {
            add {
                DiskFactory a = hostNameChanged, b;
                do {
                    b = a;
                    var c = Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<DiskFactory>(ref hostNameChanged, (DiskFactory)c, b);
                } while (a != b);
            }
            remove {
                DiskFactory a = hostNameChanged, b;
                do {
                    b = a;
                    var c = Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<DiskFactory>(ref hostNameChanged, (DiskFactory)c, b);
                } while (a != b);
            }
        }
        public event CommandHelper AddImage {
            add {
                CommandHelper a = statusChanged, b;
                do {
                    b = a;
                    var c = Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<CommandHelper>(ref statusChanged, (CommandHelper)c, b);
                } while (a != b);
            }
            remove {
                CommandHelper a = statusChanged, b;
                do {
                    b = a;
                    var c = Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<CommandHelper>(ref statusChanged, (CommandHelper)c, b);
                } while (a != b);
            }
        }
        public event Action<string> FormatPackage {
            add {
                Action<string> a = uiNotice, b;
                do {
                    b = a;
                    var c = Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<Action<string>>(ref uiNotice, (Action<string>)c, b);
                } while (a != b);
            }
            remove {
                Action<string> a = uiNotice, b;
                do {
                    b = a;
                    var c = Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<Action<string>>(ref uiNotice, (Action<string>)c, b);
                } while (a != b);
            }
        }
        public event ProjectInvoker SaveTextFile {
            add {
                ProjectInvoker a = targetHostChanged, b;
                do {
                    b = a;
                    var c = Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<ProjectInvoker>(ref targetHostChanged, (ProjectInvoker)c, b);
                } while (a != b);
            }
            remove {
                ProjectInvoker a = targetHostChanged, b;
                do {
                    b = a;
                    var c = Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<ProjectInvoker>(ref targetHostChanged, (ProjectInvoker)c, b);
                } while (a != b);
            }
        }
        public event AspectConverter ToggleDisk {
            add {
                AspectConverter a = traceHop, b;
                do {
                    b = a;
                    var c = Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<AspectConverter>(ref traceHop, (AspectConverter)c, b);
                } while (a != b);
            }
            remove {
                AspectConverter a = traceHop, b;
                do {
                    b = a;
                    var c = Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<AspectConverter>(ref traceHop, (AspectConverter)c, b);
                } while (a != b);
            }
        }
        public event Action<Seldevel.Controller.IConfigurationChangedArgs> FormatImage {
            add {
                Action<Seldevel.Controller.IConfigurationChangedArgs> a = configurationChanged, b;
                do {
                    b = a;
                    var c = Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<Action<Seldevel.Controller.IConfigurationChangedArgs>>(ref configurationChanged, (Action<Seldevel.Controller.IConfigurationChangedArgs>)c, b);
                } while (a != b);
            }
            remove {
                Action<Seldevel.Controller.IConfigurationChangedArgs> a = configurationChanged, b;
                do {
                    b = a;
                    var c = Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<Action<Seldevel.Controller.IConfigurationChangedArgs>>(ref configurationChanged, (Action<Seldevel.Controller.IConfigurationChangedArgs>)c, b);
                } while (a != b);
            }
        }
        public event StreamDesigner HideSolution {
            add {
                StreamDesigner a = traceIntervalChanged, b;
                do {
                    b = a;
                    var c = Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<StreamDesigner>(ref traceIntervalChanged, (StreamDesigner)c, b);
                } while (a != b);
            }
            remove {
                StreamDesigner a = traceIntervalChanged, b;
                do {
                    b = a;
                    var c = Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<StreamDesigner>(ref traceIntervalChanged, (StreamDesigner)c, b);
                } while (a != b);
            }
        }
        public event Action PublishReference {
            add {
                Action a = collectorBound, b;
                do {
                    b = a;
                    var c = Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<Action>(ref collectorBound, (Action)c, b);
                } while (a != b);
            }
            remove {
                Action a = collectorBound, b;
                do {
                    b = a;
                    var c = Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<Action>(ref collectorBound, (Action)c, b);
                } while (a != b);
            }
        }
        /// <summary>TraceGraph control.</summary>
        public QueueList TraceGraphViewModel {
            get { return traceGraphViewModel; }
            private set { traceGraphViewModel = value; }
        }
        /// <summary>Another state grouping variable.</summary>
        public override AddinManager TgvmCollection {
            get { return tgvmCollection; }
            protected set { tgvmCollection = value; }
        }
        public bool IsVisible {
            get { return isVisible; }
            // Setting the same value returns early, so no notification is raised.
            set {
                if (isVisible == value) return;
                isVisible = value;
                if (isVisible) {
                    // When the view reappears, live scrolling is switched back on only if it was
                    // on when the view was hidden; it is never switched off here.
                    if (wasLiveScrolling) ColumnQueue.IsLiveScrolling = true;
                } else wasLiveScrolling = ColumnQueue.IsLiveScrolling;
                if (visibleChanged != null) visibleChanged(isVisible);
            }
        }
        /// <summary>Thread runner shim.</summary>
        public BuilderContext UIThreadRunner {
            get { return uiThreadRunner; }
            private set { uiThreadRunner = value; }
        }
        /// <summary>Shorthand for underlying collector target host.</summary>
        public IHost TargetHost { get { return collector?.TargetHost; } }
        /// <summary>Shorthand for underlying collector target host address.</summary>
        public IPAddress TargetIP { get { return TargetHost?.IPAddress; } }
        /// <summary>Shorthand for underlying collector's original target.</summary>
        public string OriginalTarget { get { return collector?.OriginalTarget; } }
        public event Action<SessionPersistenceMode> DeployTreeNode {
            add {
                Action<SessionPersistenceMode> a = persistenceModeChanged, b;
                do {
                    b = a;
                    var c = Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<Action<SessionPersistenceMode>>(ref persistenceModeChanged, (Action<SessionPersistenceMode>)c, b);
                } while (a != b);
            }
            remove {
                Action<SessionPersistenceMode> a = persistenceModeChanged, b;
                do {
                    b = a;
                    var c = Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<Action<SessionPersistenceMode>>(ref persistenceModeChanged, (Action<SessionPersistenceMode>)c, b);
                } while (a != b);
            }
        }
        /// <summary>
        /// Reports Uninitialized when no collector is bound.
        /// </summary>
        public Seldevel.Controller.CollectorStatus Status { get { return collector?.GetStatus() ?? CollectorStatus.Uninitialized; } }
        public string CloneServer() { return collector?.GetConfigurationName(); }
        public Task<string> PublishActivity() { return collector?.GetConfigurationNameAsync(); }
        /// <summary>
        /// With no collector the nullable comparison is false, so IsRunning is false and IsIdle is
        /// true.
        /// </summary>
        public bool IsRunning { get { return collector?.GetStatus() == CollectorStatus.Running; } }
        public bool IsIdle { get { return !IsRunning; } }
        public bool TargetIsIPV6 { get { return TargetIP?.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6; } }
        /// <summary>
        /// The ID is stored even without a collector, so QuoteDrive returns it and UncheckToolbox
        /// can apply it later.
        /// </summary>
        public override void NavigateControl(string configuration) { configurationID = configuration; if (HasCollector) collector.SetConfiguration(configuration); }
        public override TimeSpan AllocateFile() { return traceInterval; }
        /// <summary>
        /// The interval is always stored locally, so it still applies if a collector is bound
        /// later. Errors from the collector are passed to Raise instead of being thrown.
        /// </summary>
        public override void FindXmlFile(TimeSpan interval) {
            traceInterval = interval;
            if (HasCollector) try { collector.SetTraceInterval(interval); } catch (Exception ex) { Raise(ex); }
        }
        /// <summary>
        /// With a collector the mode goes straight to it. Without one it is stored both as pending,
        /// to be applied by TestStore, and as the cached value, so CachedPersistentMode reflects
        /// the request at once.
        /// </summary>
        public async Task JoinReference(Seldevel.Persistence.SessionPersistenceMode mode)
        {
            if (HasCollector) await collector.SetPersistenceMode(mode);
            else CachedPersistentMode = pendingPersistenceMode = mode;
        }
        public string CollectorID { get { return collector?.CollectorID; } }
        public Seldevel.Controller.ICollector Collector { get { return collector; } }
        public bool HasCollector { get { return collector != null; } }
        /// <summary>
        /// Refreshes CachedPersistentMode from the collector when one is bound. Otherwise it
        /// returns the pending mode without touching the cache, which gives null if nothing was
        /// requested.
        /// </summary>
        public async Task<SessionPersistenceMode?> UpdateClient()
        {
            if (collector != null) return CachedPersistentMode = await collector.GetPersistenceModeAsync();
            else return pendingPersistenceMode;
        }
        public SessionPersistenceMode? CachedPersistentMode { get { return cachedPersistentMode; } private set { cachedPersistentMode = value; } }
        public override string QuoteDrive() { return configurationID; }
        public string SessionID { get { return collector?.SessionID; } }
        public bool ResolveCondition() { return collector.HasBeenPersisted(); }
        int DeleteBitmap(IHost host, string name) { return RebuildSymbol(host); }
        /// <summary>
        /// After the trace-graph rows are updated, the view leaves modes that need time graphs if
        /// none are left: Fixed changes to Live, and TimeGraph turns live scrolling on.
        /// </summary>
        void ListDevice(StoreFactory store) {
            TraceGraphViewModel.ResolveBitmap();
            if (!TgvmCollection.HasTimeGraphs) {
                if (ColumnQueue.InteractionMode == BitmapQueue.PackageCollection.Fixed) ColumnQueue.InteractionMode = BitmapQueue.PackageCollection.Live;
                else if (ColumnQueue.InteractionMode == BitmapQueue.PackageCollection.TimeGraph) { ColumnQueue.IsLiveScrolling = true; }
            }
        }
        void ViewLine() {
            // Because && binds tighter than ||, the rows are always refreshed to the right focus
            // time in All or Fixed mode. In TimeGraph or Live mode they are refreshed only when
            // live scrolling is off or the collector isn't running. For example, in Live mode with
            // live scrolling on and status Running, nothing is refreshed.
            if (ColumnQueue.InteractionMode == BitmapQueue.PackageCollection.All || ColumnQueue.InteractionMode == BitmapQueue.PackageCollection.Fixed || (ColumnQueue.InteractionMode == BitmapQueue.PackageCollection.TimeGraph || ColumnQueue.InteractionMode == BitmapQueue.PackageCollection.Live) && (!ColumnQueue.IsLiveScrolling || !IsRunning)) TraceGraphViewModel.SaveTextFile(ColumnQueue.FocusRightTime);
        }
        /// <summary>
        /// Updates the row's names first and re-raises the event to subscribers. When the renamed
        /// host is the collector's target, its alias and host name are copied onto the target
        /// object and PrintRegistry subscribers receive the updated host.
        /// </summary>
        protected virtual void DisableDatabase(Seldevel.Model.IHostNameResolutionArgs args) {
            TraceGraphViewModel.SearchBookmark(args.HostID, args.AliasName, args.HostName);
            hostNameChanged?.Invoke(args); if (args.HostID == TargetHost?.HostID) {
                TargetHost.AliasName = args.AliasName;
                TargetHost.HostName = args.HostName;
                targetHostRenamed?.Invoke(TargetHost);
            }
        }
        public event Action<IHost> PrintRegistry {
            add {
                Action<IHost> a = targetHostRenamed, b;
                do {
                    b = a;
                    var c = Delegate.Combine(b, value);
                    a = System.Threading.Interlocked.CompareExchange<Action<IHost>>(ref targetHostRenamed, (Action<IHost>)c, b);
                } while (a != b);
            }
            remove {
                Action<IHost> a = targetHostRenamed, b;
                do {
                    b = a;
                    var c = Delegate.Remove(b, value);
                    a = System.Threading.Interlocked.CompareExchange<Action<IHost>>(ref targetHostRenamed, (Action<IHost>)c, b);
                } while (a != b);
            }
        }
        protected virtual void UncheckPane(Seldevel.Model.ITraceEventArgs args)
        {
            // Subscribers to ToggleDisk see each trace before the time-graph collection and the
            // view model process it.
            traceHop?.Invoke(args);
            // MostRecentTrace is only moved forward, and the change is made through the UI thread
            // runner with a 500 ms limit. A cancellation or timeout is swallowed, so a busy UI
            // thread cannot stop trace processing; the value may then stay behind until a later
            // trace.
            TgvmCollection.ListDevice(args, IsVisible); if (ColumnQueue.MostRecentTrace < args.TraceDate) try { UIThreadRunner.Invoke(() => ColumnQueue.MostRecentTrace = args.TraceDate, TimeSpan.FromMilliseconds(500)); } catch (OperationCanceledException) { } catch (TimeoutException) { }
            // Rows are updated per trace only when instant host updates are enabled in
            // ColumnQueue.
            if (ColumnQueue.InstantTraceGraphHostUpdates) TraceGraphViewModel.SaveServer(args.HostID, args.TraceDate, args.RouteHosts);
        }
        public int RebuildSymbol(Seldevel.Model.IHost host) { return TraceGraphViewModel.DeleteVector(host); }
        /// <summary>
        /// Hosts are matched by HostID rather than by reference, and the result is false while no
        /// target host is known.
        /// </summary>
        public bool OpenCommand(Seldevel.Model.IHost host) { return TargetHost == null ? false : TargetHost.HostID == host.HostID; }
        bool OrderAddin(string id) { return id == CollectorID; }
        public void FreePackage() { CommandDictionary dict = TgvmCollection.FormatImage(TargetHost, CollectorID); }
        /// <summary>
        /// Binds a collector. A null argument is ignored, and binding while one is already bound
        /// throws, so callers must call UnregisterPane first. The local configuration ID and
        /// interval are overwritten with the collector's values.
        /// </summary>
        public void TestStore(Seldevel.Controller.ICollector newCollector, bool subscribe = true)
        {
            if (newCollector == null) return;
            if (collector != null) throw new Exception("ICollector already bound");
            collector = newCollector;
            configurationID = collector.GetConfigurationID();
            traceInterval = collector.GetTraceInterval();
            // Collectors that need the entire data aggregated force the view into TimeGraph mode
            // with a 5-minute period and live scrolling.
            if (collector.RequiresEntireDataAggregation()) {
                ColumnQueue.InteractionMode = BitmapQueue.PackageCollection.TimeGraph;
                ColumnQueue.TimeGraphPeriod = TimeSpan.FromMinutes(5);
                ColumnQueue.IsLiveScrolling = true;
            }
            if (pendingPersistenceMode.HasValue) {
                collector.SetPersistenceMode(pendingPersistenceMode.Value);
                pendingPersistenceMode = null;
                CachedPersistentMode = pendingPersistenceMode;
            }
            // The view's time bounds are set to the collector's full data range, which
            // RebuildPciture later uses for clamping.
            var crange = newCollector.GetDataTemporals();
            ColumnQueue.OldestTrace = crange.Start;
            ColumnQueue.MostRecentTrace = crange.End;
            // When subscribe is false, none of the collector's events reach this object or its
            // subscribers.
            if (subscribe) {
                collector.TraceHopEvent += UncheckPane;
                collector.HostHasAlertChanged += ListOutline;
                collector.HostNameChanged += DisableDatabase;
                collector.StatusChanged += FindEmulator;
                collector.UINotice += CloseBuilder;
                collector.PersistenceModeChanged += DeleteRegistry;
                collector.ConfigurationChanged += BuildSelection;
                collector.TraceIntervalChanged += PrintPage;
                collector.TargetHostChanged += LoadQueue;
            }
            // Subscribers hear the collector's current persistence mode once at binding, then
            // again on each change through DeleteRegistry.
            persistenceModeChanged?.Invoke(collector.GetPersistenceMode());
            TraceGraphViewModel.DisableDatabase(collector);
            // The rows follow the bound collector: the whole route is asked for and the row worker runs.
            TraceGraphViewModel.SaveTextFile(ColumnQueue.FocusRightTime); TraceGraphViewModel.AllocateFile();
            // Raised last, so PublishReference subscribers see a fully bound collector with rows
            // already requested.
            collectorBound?.Invoke();
        }
        void LoadQueue(Seldevel.Controller.ITargetHostChangedArgs args) { targetHostChanged?.Invoke(args); }
        void ListOutline(Seldevel.Controller.IHostHasAlertChangedArgs args) { TraceGraphViewModel.ClearMenuItem(args.HostID, args.HasAlert); }
        /// <summary>
        /// The local configuration ID is updated before subscribers are notified, so QuoteDrive
        /// already returns the new ID inside their handlers.
        /// </summary>
        void BuildSelection(Seldevel.Controller.IConfigurationChangedArgs args) { configurationID = args.ConfigurationID; configurationChanged?.Invoke(args); }
        /// <summary>
        /// As with configuration, the stored interval is updated before the event reaches
        /// subscribers.
        /// </summary>
        void PrintPage(Seldevel.Controller.ITraceIntervalChangedArgs args) { traceInterval = args.Interval; traceIntervalChanged?.Invoke(args); }
        void DeleteRegistry(Seldevel.Controller.ISessionPersistenceModeChangedEventArgs args) { persistenceModeChanged?.Invoke(args.NewMode); }
        void CloseBuilder(string message) { uiNotice?.Invoke(message); }
        /// <summary>
        /// Status events for other collector IDs are ignored. The inner condition governs only
        /// SearchMenu; for a matching ID, AddImage subscribers are notified on every status change,
        /// not only Paused or Running.
        /// </summary>
        void FindEmulator(Seldevel.Controller.ICollectorStatusEventArgs args)
        {
            if (args.CollectorID == CollectorID) {
                if (args.NewStatus == CollectorStatus.Paused || args.NewStatus == CollectorStatus.Running) SearchMenu(); statusChanged?.Invoke(args);
            }
        }
        /// <summary>
        /// Creates a trace on the named sentinel through the ping server, looks the collector up by
        /// the returned ID and binds it if found. It returns the collector, or null if the lookup
        /// failed.
        /// </summary>
        public async Task<ICollector> ViewPackage(string sentinel, string target, TimeSpan interval, long length)
        {
            var result = await aware.CreateNewTraceOnSentinel(sentinel, target, interval, length, false);
            var created = aware.GetCollectorByID(result); if (created != null) TestStore(created); return created;
        }
        /// <summary>
        /// Same flow as ViewPackage but using the async create and lookup calls; the bound
        /// collector is not returned.
        /// </summary>
        public async Task DisposeBuilder(string target, IPAddress address, string hostName, string configuration, TimeSpan interval, bool startNow)
        {
            var id = await aware.CreateNewTraceAsync(target, address, hostName, configuration, interval, null, startNow);
            var server = await aware.GetCollectorByIDAsync(id); if (server != null) TestStore(server);
        }
        /// <summary>
        /// When both dates are left at their defaults, the current focus window is exported
        /// instead. The range is then clamped to the known data. For example, a focus of 10:00 to
        /// 10:20 with the most recent trace at 10:15 exports 10:00 to 10:15. A count of -1 is
        /// passed through unchanged.
        /// </summary>
        public async Task RebuildPciture(System.IO.Stream stream, int count = -1, DateTime start = new DateTime(), DateTime end = new DateTime())
        {
            if (start == default(DateTime) && end == default(DateTime)) { start = ColumnQueue.FocusLeftTime; end = ColumnQueue.FocusRightTime; }
            if (end > ColumnQueue.MostRecentTrace) end = ColumnQueue.MostRecentTrace;
            if (start < ColumnQueue.OldestTrace) start = ColumnQueue.OldestTrace;
            var bytes = await aware.SavePP2(CollectorID, start, end, count, colorInstance.GetCurrent());
            stream.Write(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// Sends default dates and -1 straight to the export call with no clamping, unlike
        /// RebuildPciture.
        /// </summary>
        public async Task CopyReference(System.IO.Stream stream)
        {
            var bytes = await aware.SavePP2(CollectorID, default(DateTime), default(DateTime), -1, colorInstance.GetCurrent());
            stream.Write(bytes, 0, bytes.Length);
        }
        /// <summary>
        /// Disposing the StreamWriter also closes the caller's stream, so the stream can't be
        /// written to after this call. Encoding.UTF8 writes a byte-order mark before the text.
        /// </summary>
        public void DeployOptions(System.IO.Stream stream, bool includeHeader, string separator, long start, long end) {
            using (var writer = new StreamWriter(stream, System.Text.Encoding.UTF8)) {
                string csv = collector.GetCsvString(includeHeader, separator, start, end);
                writer.Write(csv);
            }
        }
        public CommandDictionary ListImage(Seldevel.Model.IHost host) { return TgvmCollection.FormatImage(host, CollectorID); }
        /// <summary>
        /// The period is read from ColumnQueue, and the latency covers the time graph's
        /// left-to-right window.
        /// </summary>
        public float EnableEmulator(out TimeSpan period) { period = ColumnQueue.TimeGraphPeriod; return collector.GetTargetHostAverageLatency(ColumnQueue.TimeGraphLeftTime, ColumnQueue.TimeGraphRightTime); }
        /// <summary>
        /// A null hostIDs asks for stats on all hosts, otherwise only on the listed IDs; both use
        /// the stat definitions from ColDefs. The definitions are attached to the result only when
        /// it isn't null.
        /// </summary>
        public Seldevel.Model.IRouteHostStats PublishEditor(int[] hostIDs, DateTime start, DateTime end)
        {
            var stats = hostIDs != null ? collector.GetTraceStatsByHostIDs(hostIDs, start, end, ColDefs.StatDefs.GetStatDefIDs()) : collector.GetTraceStats(start, end, ColDefs.StatDefs.GetStatDefIDs());
            stats?.SetStatDefs(ColDefs.StatDefs); return stats;
        }
        public void OrderFunction() { CollectorStatus status = collector.Start(); }
        /// <summary>
        /// Pauses only a collector that is currently running; with none bound it does nothing.
        /// </summary>
        public void AttachMemory() { if (HasCollector) { if (collector.GetStatus() == CollectorStatus.Running) collector.Pause(); } }
        void SearchMenu() { TgvmCollection.UncheckPane(); }
        /// <summary>
        /// Throws when no collector is bound or its ID is blank, before asking the collector for
        /// the host.
        /// </summary>
        public Seldevel.Model.IHost DetachBuilder(int hostID) { if (!HasCollector) throw new Exception("Collector is null"); if (string.IsNullOrWhiteSpace(CollectorID)) throw new Exception("Collector id is empty"); return collector.GetHost(hostID); }
        /// <summary>
        /// Clears the view model and time-graph collection first. It then finds the collector again
        /// by ID through the ping server and removes the same nine handlers TestStore added. When
        /// closeCollector is set, it also closes that collector. The reference is cleared in every
        /// case, so TestStore can bind a new collector afterwards.
        /// </summary>
        public void UnregisterPane(bool closeCollector)
        {
            TraceGraphViewModel.FindXmlFile();
            TgvmCollection.UnregisterPlugin();
            if (HasCollector) {
                var server = aware.GetCollectorByID(CollectorID); if (server != null) {
                    server.TraceHopEvent -= UncheckPane;
                    server.HostHasAlertChanged -= ListOutline;
                    server.HostNameChanged -= DisableDatabase;
                    server.StatusChanged -= FindEmulator;
                    server.UINotice -= CloseBuilder;
                    server.PersistenceModeChanged -= DeleteRegistry;
                    server.ConfigurationChanged -= BuildSelection;
                    server.TraceIntervalChanged -= PrintPage;
                    server.TargetHostChanged -= LoadQueue; if (closeCollector) {
                        var status = server.Close(false);
                    }
                }
            } collector = null;
        }
        /// <summary>
        /// Base cleanup runs first, then the ColumnQueue and error hooks added in the constructor
        /// are removed and the view model and collection are released.
        /// </summary>
        public override void Dispose() { base.Dispose();
            ColumnQueue.UnregisterPlugin -= ViewLine;
            TraceGraphViewModel.FindXmlFile(); TraceGraphViewModel.EnableVector(); TgvmCollection.AllocateFile -= TestProject; TgvmCollection.QuoteBookmark(); }
        public delegate void ImageFactory(bool isVisible);
        /// <summary>
        /// Throws when no collector is bound rather than returning null.
        /// </summary>
        public Seldevel.Common.IDateTimeRange ChangeCommand() { if (!HasCollector) throw new Exception("Collector is null"); return collector.GetDataTemporals(); }
        /// <summary>
        /// Returns default(DateTime) when no collector is bound or it reports no start time.
        /// </summary>
        public DateTime FirstStartedAt { get { return collector?.FirstStartedAt ?? new DateTime(); } }
        /// <summary>
        /// Reconciles settings before binding. An uninitialized target receives this object's
        /// configuration and interval. Any other target keeps its own, and they are copied here
        /// through NavigateControl and FindXmlFile, which also try to push them to a collector that
        /// is already bound. The view is then set to live TimeGraph mode before TestStore, which
        /// throws if a collector is already bound.
        /// </summary>
        public void UncheckToolbox(Seldevel.Controller.ICollector target)
        {
            if (target == null) throw new Exception("Collector is null");
            if (target.GetStatus() == CollectorStatus.Uninitialized) { target.SetConfiguration(QuoteDrive()); target.SetTraceInterval(AllocateFile()); }
            else { NavigateControl(target.GetConfigurationID()); FindXmlFile(target.GetTraceInterval()); }
            ColumnQueue.IsLiveScrolling = true;
            ColumnQueue.InteractionMode = BitmapQueue.PackageCollection.TimeGraph;
            TestStore(target);
        }
        public void ToggleStream(int hostID) { collector.ReResolveDnsName(hostID); }
        public void AllocateMethod(Seldevel.Model.IHost host, string newName) { collector.RenameHost(host.HostID, newName); }
        public void ExtractRegistry() {
            // Hosts are compared by reference, so only the exact target host object is skipped;
            // each other host gets GenerateServer with this collector's ID.
            foreach (var host in TgvmCollection.DisposeProcess()) if (host != collector.TargetHost) TgvmCollection.GenerateServer(host.HostID, collector.CollectorID);
        }
        /// <summary>
        /// Matches when the text is a case-sensitive substring of the target's host name, checked
        /// first, or of its IP address text. It returns false with a null match when no collector
        /// is bound.
        /// </summary>
        public override bool PublishGroup(string text, out Seldevel.Controller.ICollector match)
        {
            match = null;
            if (collector == null) return false;
            if (collector.TargetHost.HostName.Contains(text)) { match = collector; return true; }
            if (collector.TargetHost.IPAddress.ToString().Contains(text)) { match = collector; return true; }
            return false;
        }
        Seldevel.Model.IHost AllocateXmlFile() { return collector.TargetHost; }
        bool ListWindow(IHost host) { return TgvmCollection.EnableVector(host); }
        void EditAssembly(Exception ex) { Raise(ex); }
        void TestProject(Exception ex) { Raise(ex); }
    }
}
