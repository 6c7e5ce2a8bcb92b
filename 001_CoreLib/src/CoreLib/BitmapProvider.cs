using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace CoreLib
{
    /// <summary>
    /// The collector: one target's trace. It schedules the traces through the ping server's packet
    /// scheduler, keeps the samples, routes, hosts and comments in memory, hands them to its
    /// session record, and answers the statistics, buckets and exports asked of it.
    /// </summary>
    public partial class BitmapProvider : RemotableService, ICollector
    {
        private static readonly HostStatDefCollection allStatDefs = new HostStatDefCollection(true);

        private readonly QueueResolver pingServer;
        private readonly DirectoryManager directoryManager;
        private readonly ConcurrentDictionary<int, PathStack> hostEvents = new ConcurrentDictionary<int, PathStack>();
        private readonly HashSet<int> alertHosts = new HashSet<int>();
        private CancellationTokenSource cancellation = new CancellationTokenSource();
        private BookmarkLayout tracer;
        private CollectorSettings settings = new CollectorSettings();
        private CollectorStatus status = CollectorStatus.Uninitialized;
        private TimeSpan traceInterval;
        private string configurationName;
        private bool startedOnce;

        public BitmapProvider(QueueResolver pingServer, DirectoryManager directoryManager, IServerTransport transport,
            CollectorMode collectorMode, string sessionID, long hubSessionID)
            : base(transport, "Collector", false)
        {
            this.pingServer = pingServer;
            this.directoryManager = directoryManager;
            CollectorMode = collectorMode;
            SessionID = string.IsNullOrEmpty(sessionID) ? Guid.NewGuid().ToString() : sessionID;
            UncheckPane = hubSessionID;
            Hosts.HostCreated += host => IncreasePlugin?.Invoke(this, host);
            Hosts.HostNameChanged += args =>
            {
                HostNameChanged?.Invoke(args);
                if (hostEvents.TryGetValue(args.HostID, out var publisher))
                    publisher.AllocateFile(args);
            };
            Hosts.HostUpdated += (host, updateNumber) => Persist(() => AllocateFile.DeleteBitmap(host));
            directoryManager.RegisterCollector(CollectorID, new EmulatorConverter
            {
                PacketResponseCallback = packet => tracer?.UnregisterPlugin(packet),
                EngineContextExceptionCallback = exception => ClearIcon?.Invoke(exception)
            });
        }

        public event MenuItemSerializer HostHasAlertChanged;
        public event AspectConverter TraceHopEvent;
        public event CommandHelper StatusChanged;
        public event ConfigToken PersistenceModeChanged;
        public event MemorySite DynamicDnsModeChanged;
        public event ConditionService CommentsChanged;
        public event DiskFactory HostNameChanged;
        public event DatabaseToken ConfigurationChanged;
        public event StreamDesigner TraceIntervalChanged;
        public event ProjectInfo FinalHopOnlyChanged;
        public event ProjectInvoker TargetHostChanged;
        public event Action<string> UINotice;

        /// <summary>
        /// Raised with each status change and the collector it belongs to.
        /// </summary>
        public event Action<ICollectorStatusEventArgs, BitmapProvider> ClearMenuItem;

        /// <summary>
        /// Raised when a trace is started.
        /// </summary>
        public event SymbolSettings ResolveBitmap;

        /// <summary>
        /// Raised when a trace is complete.
        /// </summary>
        public event ClientList TraceCompleteEvent;

        /// <summary>
        /// Raised with the failures of the tracing engine.
        /// </summary>
        public event Action<Exception> ClearIcon;

        /// <summary>
        /// Raised with the failures of the session record.
        /// </summary>
        public event Action<Exception> DeleteVector;

        /// <summary>
        /// Raised when a host first appears on one of the routes.
        /// </summary>
        public event Action<BitmapProvider, ViewScope> IncreasePlugin;

        public string CollectorID { get; } = Guid.NewGuid().ToString();
        public string SessionID { get; }
        public long UncheckPane { get; set; }
        public CollectorMode CollectorMode { get; }
        public string SentinelID { get; set; }
        public long HubSentinelID { get; set; }
        public string MagnetoID { get; set; }
        public string OriginalTarget { get; private set; }
        public DateTime FirstStartedAt { get; set; }
        public DateTime StoppedAt { get; set; }
        public bool RequiresImportToStart { get; set; }
        public bool IsTracingFullRoute { get; private set; } = true;
        public string ConfigurationID { get; private set; }

        /// <summary>
        /// The samples, routes and comments; also the lock around them.
        /// </summary>
        public TreeNodeInvoker Entities { get; } = new TreeNodeInvoker();
        public Hosts Hosts { get; } = new Hosts();

        /// <summary>
        /// The session record the collector writes to; a record that keeps nothing until the ping
        /// server hands it a stored one.
        /// </summary>
        public ActivityInvoker AllocateFile { get; private set; } = new TreeNodeEditor();
        public SymbolStack AggregateRequests { get; set; }

        /// <summary>
        /// The settings of the collector's configuration.
        /// </summary>
        public CollectorSettings QuoteDrive => settings;

        /// <summary>
        /// The name resolver the hosts are looked up through.
        /// </summary>
        public FormEventArgs QuoteBookmark => DeviceToken.colorInstance;

        /// <summary>
        /// True once the collector is closing or closed.
        /// </summary>
        public bool UnregisterPlugin => status == CollectorStatus.Closing || status == CollectorStatus.Closed;

        /// <summary>
        /// The routes taken lately, newest last.
        /// </summary>
        public List<ActivityConverter> awj { get; } = new List<ActivityConverter>();

        /// <summary>
        /// The ranges asked for lately; samples they cover are kept in memory.
        /// </summary>
        public List<DockingPaneOptions> axj { get; } = new List<DockingPaneOptions>();

        public ViewScope FindAssistant => Hosts.TargetHost;
        public IHost TargetHost => Hosts.TargetHost;

        public CollectorStatus Status
        {
            get => status;
            set
            {
                if (status == value)
                    return;
                status = value;
                var args = new CollectorStatusEventArgs
                {
                    CollectorID = CollectorID,
                    NewStatus = value,
                    Action = value == CollectorStatus.Running ? CollectorAction.Started
                        : value == CollectorStatus.Closed ? CollectorAction.Closed : CollectorAction.Paused,
                    FirstTimeStarted = value == CollectorStatus.Running && !startedOnce
                };
                if (value == CollectorStatus.Running)
                    startedOnce = true;
                StatusChanged?.Invoke(args);
                ClearMenuItem?.Invoke(args, this);
            }
        }

        public TimeSpan TraceInterval
        {
            get => traceInterval;
            set
            {
                traceInterval = value;
                TraceIntervalChanged?.Invoke(new TraceIntervalChangedArgs { CollectorID = CollectorID, Interval = value });
            }
        }

        /// <summary>
        /// A range of samples asked for at a time.
        /// </summary>
        public class DockingPaneOptions
        {
            public DateTime DateRequested { get; set; }
            public DateTime LoadedTo { get; set; }
        }

        /// <summary>
        /// Takes the session record and the collector's settings from it.
        /// </summary>
        public void FindXmlFile(ActivityInvoker sessionRecord)
        {
            AllocateFile = sessionRecord;
            IsTracingFullRoute = !sessionRecord.FinalHopOnly;
        }

        /// <summary>
        /// Opens a stored session: its record, its target and its samples.
        /// </summary>
        public void AddOutline(ActivityInvoker sessionRecord)
        {
            FindXmlFile(sessionRecord);
            var target = PageProvider.Parse(sessionRecord.OriginalTarget ?? string.Empty, false);
            if (!IPAddress.TryParse(target.Hostname, out var address))
                address = QuoteBookmark.QuoteDrive(target.Hostname, AddressFamily.InterNetwork).FirstOrDefault() ?? IPAddress.Loopback;
            ViewLine(sessionRecord.OriginalTarget, address, target.Hostname);
            lock (Entities)
            {
                sessionRecord.QuoteBookmark(Entities, Hosts, null);
                if (Entities.SampleSets.Count > 0)
                {
                    FirstStartedAt = Entities.SampleSets.CloseServer.First();
                    StoppedAt = Entities.SampleSets.CloseServer.Last();
                }
            }
        }

        /// <summary>
        /// Sets the target: the text it was given, its address and host name.
        /// </summary>
        public void ViewLine(string target, IPAddress targetIP, string targetHostname)
        {
            OriginalTarget = target?.Split(new[] { ' ' }, 2).FirstOrDefault();
            var alias = PageProvider.Parse(target ?? string.Empty, false).Alias;
            var host = Hosts.GetOrAddHost(QuoteBookmark, targetHostname ?? string.Empty, targetIP, alias);
            Hosts.SetTargetHost(host);
            TargetHostChanged?.Invoke(new TargetHostChangedArgs { CollectorID = CollectorID, HostID = host.HostID, IPAddress = targetIP });
        }

        public void SetConfiguration(string configID)
        {
            var configuration = QueueResolver.SettingStorage?.GetServerConfiguration(configID);
            if (configuration != null)
            {
                settings = configuration.Engine;
                configurationName = configuration.Name;
            }
            ConfigurationID = configID;
            ConfigurationChanged?.Invoke(new ConfigurationChangedArgs { CollectorID = CollectorID, ConfigurationID = configID, ConfigurationName = configurationName });
        }

        public CollectorStatus Start()
        {
            if (RequiresImportToStart)
                throw new RequiresImportToStartException();
            if (tracer == null)
            {
                cancellation = new CancellationTokenSource();
                tracer = new BookmarkLayout(Entities, Hosts, awj, directoryManager, CollectorID, QuoteBookmark, () => TraceInterval,
                    () => status, () => settings, () => !IsTracingFullRoute, cancellation.Token);
                tracer.QuoteDrive += exception => ClearIcon?.Invoke(exception);
                tracer.aye = args => ResolveBitmap?.Invoke(args);
                tracer.ayf = OnTraceHop;
                tracer.PublishGroup += OnTraceCompleted;
                directoryManager.AllocateFile(tracer.UncheckPane(true));
            }
            if (FirstStartedAt == default(DateTime))
                FirstStartedAt = DateTime.UtcNow;
            Status = CollectorStatus.Running;
            return status;
        }

        public CollectorStatus Pause()
        {
            StopTracing();
            Status = CollectorStatus.Paused;
            return status;
        }

        public CollectorStatus AdminAppropriation(bool disable)
        {
            if (!disable)
                return Start();
            StopTracing();
            Status = CollectorStatus.AdminPaused;
            return status;
        }

        public CollectorStatus Close(bool allCollectorsClosing)
        {
            Status = CollectorStatus.Closing;
            StopTracing();
            directoryManager.UnregisterCollector(CollectorID);
            Persist(() => AllocateFile.CloseServer());
            Status = CollectorStatus.Closed;
            return status;
        }

        private void StopTracing()
        {
            tracer?.AllocateFile();
            tracer = null;
            cancellation.Cancel();
            StoppedAt = DateTime.UtcNow;
        }

        private void OnTraceHop(ITraceEventArgs args)
        {
            TraceHopEvent?.Invoke(args);
            if (hostEvents.TryGetValue(args.HostID, out var publisher))
                publisher.NavigateControl(args);
            if (args.TraceComplete)
                TraceCompleteEvent?.Invoke(args);
        }

        /// <summary>
        /// A finished trace is written to the session record when the session is kept.
        /// </summary>
        private void OnTraceCompleted(ProcessEditor sampleSet, bool createdNewRoute)
        {
            if (AllocateFile.PersistenceMode != SessionPersistenceMode.PersistLocally)
                return;
            Persist(() =>
            {
                if (createdNewRoute)
                    AllocateFile.FindAssistant(sampleSet.PublishGroup, Entities, Hosts);
                AllocateFile.ClearMenuItem(sampleSet, Entities, Hosts);
            });
        }

        private void Persist(Action write)
        {
            try
            {
                write();
            }
            catch (Exception exception)
            {
                DeleteVector?.Invoke(exception);
            }
        }

        /// <summary>
        /// Reports a failure message through the engine's failure event; true when someone takes it.
        /// </summary>
        public bool GenerateEditor(string message)
        {
            var handler = ClearIcon;
            handler?.Invoke(new Exception(message));
            return handler != null;
        }

        public bool GenerateException(string message) => GenerateEditor(message);

        public void FindAction(BuilderAttribute aggregationBuckets)
        {
            if (AggregateRequests != null)
                AggregateRequests.FindAssistant = aggregationBuckets;
        }

        public bool RequiresEntireDataAggregation() => AggregateRequests?.FindAssistant == null;

        public void ProcessSampleSetAggregation(ProgressInfo progressInfo = null)
            => AggregateRequests?.UnregisterPlugin(SessionID, DateTime.MinValue, settings.AggregationBucketSize, Entities, Hosts, () => status);

        /// <summary>
        /// The last count sample sets, or all of them when count is not positive.
        /// </summary>
        public IEnumerable<ProcessEditor> DisconnectDatabase(int count)
        {
            lock (Entities)
            {
                var sampleSets = Entities.SampleSets.IncreasePane;
                return sampleSets.Skip(count > 0 ? Math.Max(0, sampleSets.Count - count) : 0).ToList();
            }
        }

        /// <summary>
        /// The sample sets of a range (ticks), the last count of them when count is positive.
        /// </summary>
        public IEnumerable<ProcessEditor> DisconnectDatabase(ServerProvider range, int count)
        {
            lock (Entities)
            {
                var sampleSets = Entities.SampleSets.IncreasePane
                    .Where(sampleSet => sampleSet.TraceDatime.Ticks >= range.Start && sampleSet.TraceDatime.Ticks <= range.End).ToList();
                return sampleSets.Skip(count > 0 ? Math.Max(0, sampleSets.Count - count) : 0).ToList();
            }
        }

        /// <summary>
        /// Loads a range from the session record and keeps it from being trimmed for a while.
        /// </summary>
        public void EnsureSampleRangeLoaded(DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad)
        {
            lock (axj)
                axj.Add(new DockingPaneOptions { DateRequested = DateTime.UtcNow, LoadedTo = startTime });
            lock (Entities)
            {
                if (Entities.SampleSets.Count > 0 && Entities.SampleSets.CloseServer[0] <= startTime)
                    return;
                Persist(() => AllocateFile.DeleteVector(Entities, Hosts, startTime, endTime, extraSamplesBefore, maxSamplesToLoad));
            }
        }

        public Task<SessionPersistenceMode> GetPersistenceModeAsync() => Task.FromResult(GetPersistenceMode());

        public SessionPersistenceMode GetPersistenceMode() => AllocateFile.PersistenceMode;

        public Task SetPersistenceMode(SessionPersistenceMode newMode)
        {
            var oldMode = AllocateFile.PersistenceMode;
            Persist(() =>
            {
                AllocateFile.AllocateFile(newMode);
                if (newMode == SessionPersistenceMode.PersistLocally && oldMode != newMode)
                    PersistEntities(null);
            });
            PersistenceModeChanged?.Invoke(new SessionPersistenceModeChangedEventArgs { OldMode = oldMode, NewMode = newMode });
            return Task.CompletedTask;
        }

        public void SetDynamicDnsMode(DynamicDnsMode newMode)
        {
            var oldMode = AllocateFile.DynamicDnsMode;
            Persist(() => AllocateFile.DisableDatabase(newMode));
            DynamicDnsModeChanged?.Invoke(new SessionDynamicDnsModeChangedEventArgs { OldMode = oldMode, NewMode = newMode });
        }

        public bool IsTracingToFullRoute() => IsTracingFullRoute;

        public bool HostHasAlert(int hostID)
        {
            lock (alertHosts)
                return alertHosts.Contains(hostID);
        }

        public void SetHostHasAlert(int hostID, bool hasAlert)
        {
            bool changed;
            lock (alertHosts)
                changed = hasAlert ? alertHosts.Add(hostID) : alertHosts.Remove(hostID);
            if (changed)
                HostHasAlertChanged?.Invoke(new HostHasAlertChangedArgs { HostID = hostID, HasAlert = hasAlert });
        }

        public CollectorStatus GetStatus() => status;

        public Task<CollectorStatus> GetStatusAsync() => Task.FromResult(status);

        /// <summary>
        /// The name the hub gave the sentinel this collector runs on, as last fetched; empty for a
        /// local collector.
        /// </summary>
        public string GetSentinelName()
            => QueueResolver.SettingStorage?.GetMagHubClientSettings().SentinelInfos.FirstOrDefault(sentinel => sentinel.UniqueID == SentinelID)?.Name ?? string.Empty;

        public Task<string> GetSentinelNameAsync() => Task.FromResult(GetSentinelName());

        public IList<IComment> GetComments() => Entities.Comments.FindXmlFile().Cast<IComment>().ToList();

        public IComment UpdateComment(IComment comment, CommentAction action)
        {
            OutlineDictionary changed;
            switch (action)
            {
                case CommentAction.Create:
                    changed = Entities.Comments.FindAssistant(comment.Date, comment.Contents);
                    break;
                case CommentAction.Update:
                    changed = Entities.Comments.SearchBookmark(comment.CommentID, comment.Contents);
                    break;
                case CommentAction.Delete:
                    changed = Entities.Comments.ClearMenuItem(comment.CommentID);
                    break;
                default:
                    return comment;
            }
            if (changed == null)
                return null;
            Persist(() => AllocateFile.FreeSelection(changed));
            CommentsChanged?.Invoke(new CommentChangedArgs { Comment = changed, Action = action });
            return changed;
        }

        /// <summary>
        /// The comment nearest to a date, when it is within the given minutes.
        /// </summary>
        public IComment GetComment(DateTime date, double maxDiffMinutes)
        {
            return Entities.Comments.FindXmlFile()
                .Where(comment => Math.Abs((comment.Date - date).TotalMinutes) <= maxDiffMinutes)
                .OrderBy(comment => Math.Abs((comment.Date - date).Ticks)).FirstOrDefault();
        }

        public IHost GetTargetHost() => Hosts.TargetHost;

        public IHost GetHost(int hostID) => Hosts.GetHostByHostID(hostID);

        public int FindHostByIP(IPAddress ip) => Hosts.FindHostByIP(ip)?.HostID ?? -1;

        public string GetOriginalTargetWithAlias()
        {
            var alias = Hosts.TargetHost?.AliasName;
            return string.IsNullOrEmpty(alias) ? OriginalTarget : OriginalTarget + " " + alias;
        }

        public IHost[] GetHosts(int[] hostIDs) => Hosts.GetHostsByHostIDs(hostIDs).Cast<IHost>().ToArray();

        public string GetConfigurationName() => configurationName;

        public Task<string> GetConfigurationNameAsync() => Task.FromResult(configurationName);

        public string GetConfigurationID() => ConfigurationID;

        public Task<string> GetConfigurationIDAsync() => Task.FromResult(ConfigurationID);

        public void AdjustRoute(bool showFullRoute, OutlineDictionary comment = null)
        {
            IsTracingFullRoute = showFullRoute;
            if (comment != null)
                UpdateComment(comment, CommentAction.Create);
            FinalHopOnlyChanged?.Invoke(new FinalHopOnlyChangedArgs { CollectorID = CollectorID, FinalHopOnly = !showFullRoute });
        }

        public void SetTraceInterval(TimeSpan interval) => TraceInterval = interval;

        public Task<TimeSpan> GetTraceIntervalAsync() => Task.FromResult(traceInterval);

        public TimeSpan GetTraceInterval() => traceInterval;

        public IDateTimeRange GetDataTemporals()
        {
            lock (Entities)
                return Entities.SampleSets.Count == 0
                    ? new DateTimeRange(FirstStartedAt, FirstStartedAt)
                    : new DateTimeRange(Entities.SampleSets.CloseServer.First(), Entities.SampleSets.CloseServer.Last());
        }

        public float GetTargetHostAverageLatency(DateTime startTime, DateTime endTime)
        {
            var latencies = Latencies(Hosts.TargetHost, startTime, endTime).Where(latency => latency >= 0).ToList();
            return latencies.Count == 0 ? float.NaN : latencies.Average();
        }

        public bool HasBeenPersisted() => AllocateFile.DbID > 0;

        public IRouteHostStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
            => Stats(Hosts.GetHostsByHostIDs(hostIDs), startDatime, endDatime, StatDefIDs);

        public IRouteHostStats GetTraceStats(DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
        {
            List<ViewScope> hosts;
            lock (Entities)
                hosts = SampleSetsIn(startDatime, endDatime).SelectMany(sampleSet => sampleSet.PublishGroup.Hosts.Select(hop => hop.Value))
                    .Where(host => host != Hosts.EmptyHost).Distinct().ToList();
            return Stats(hosts, startDatime, endDatime, StatDefIDs);
        }

        /// <summary>
        /// Each host's figures over a range: the last, average, lowest and highest latency, the
        /// jitter (mean change between replies), the probes sent and lost, its hop and the route
        /// length, and the collector's state.
        /// </summary>
        private IRouteHostStats Stats(IEnumerable<ViewScope> hosts, DateTime start, DateTime end, int[] statDefIDs)
        {
            var statDefs = allStatDefs.CreateSubset(statDefIDs);
            var stats = new List<IRouteHostStat>();
            foreach (var host in hosts)
            {
                var stat = new ConfigEditor(host.HostID, DriveInvoker.colorInstance, statDefs);
                void Set<T>(HostStatDef<T> def, T value)
                {
                    if (def != null)
                        stat.SetValue(def, value);
                }
                var latencies = Latencies(host, start, end).ToList();
                var replies = latencies.Where(latency => latency >= 0).ToList();
                Set(statDefs.TotalPacketCount, latencies.Count);
                Set(statDefs.LostPacketCount, latencies.Count(DriveSet.NavigateControl));
                Set(statDefs.LastLatency, latencies.Count == 0 ? float.NaN : latencies.Last());
                Set(statDefs.Average, replies.Count == 0 ? float.NaN : replies.Average());
                Set(statDefs.Minimum, replies.Count == 0 ? float.NaN : replies.Min());
                Set(statDefs.Maximum, replies.Count == 0 ? float.NaN : replies.Max());
                Set(statDefs.Jitter, replies.Count < 2 ? 0f : replies.Zip(replies.Skip(1), (first, second) => Math.Abs(second - first)).Average());
                Set(statDefs.HasAlert, HostHasAlert(host.HostID));
                Set(statDefs.CollectorStatus, status);
                Set(statDefs.ConfigName, configurationName ?? string.Empty);
                Set(statDefs.SentinelName, GetSentinelName());
                lock (Entities)
                {
                    var last = SampleSetsIn(start, end).LastOrDefault(sampleSet => sampleSet.PublishGroup.Hosts.TryGetHopNumber(host, out _));
                    if (last != null && last.PublishGroup.Hosts.TryGetHopNumber(host, out var hop))
                        Set(statDefs.HostHopNumber, hop);
                    Set(statDefs.RouteLength, last?.PublishGroup.Hosts.Count ?? 0);
                    Set(statDefs.RouteChanged, SampleSetsIn(start, end).Any(sampleSet => sampleSet.RouteChanged));
                }
                stats.Add(stat);
            }
            return new MenuSet { RouteHosts = stats.Select(stat => stat.HostID).ToArray(), Stats = stats.ToArray() };
        }

        /// <summary>
        /// The latencies one host gave in a range, one a sample set whose route holds it.
        /// </summary>
        private IEnumerable<float> Latencies(ViewScope host, DateTime start, DateTime end)
        {
            lock (Entities)
                return SampleSetsIn(start, end)
                    .Select(sampleSet => sampleSet.QuoteDrive(host, out var latency) ? (float?)latency : null)
                    .Where(latency => latency.HasValue && !DriveSet.DisableDatabase(latency.Value)).Select(latency => latency.Value).ToList();
        }

        private IEnumerable<ProcessEditor> SampleSetsIn(DateTime start, DateTime end)
            => Entities.SampleSets.IncreasePane.Where(sampleSet => sampleSet.TraceDatime >= start && sampleSet.TraceDatime <= end);

        public void PersistEntities(string progressLoaderID)
        {
            lock (Entities)
                Persist(() => AllocateFile.FindXmlFile(Entities, Hosts, true));
        }

        public IDataPointBuckets GetDataPointBuckets(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter)
            => WindowStream.PublishGroup(this, Entities, hostID, startTime, endTime, ticksPerPoint, includeJitter);

        /// <summary>
        /// The publisher of one host's events, made on first use.
        /// </summary>
        public IHostEvents GetHostEvents(int hostID) => hostEvents.GetOrAdd(hostID, id => new PathStack(id, Transport));

        public void ReResolveDnsName(int hostID)
        {
            var host = Hosts.GetHostByHostID(hostID);
            if (host != null)
                Hosts.BeginResolveDnsName(QuoteBookmark, host);
        }

        public void RenameHost(int hostID, string newName)
        {
            var host = Hosts.GetHostByHostID(hostID);
            if (host != null)
                Hosts.SetAliasName(host, newName);
        }

        /// <summary>
        /// The samples of a range (ticks; 0 to 0 is all of them) as CSV: one row a hop of each
        /// sample set, or in the wide form one row a sample set and one column a host.
        /// </summary>
        public string GetCsvString(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd)
        {
            var range = new ServerProvider { Start = focusDateStart, End = focusDateEnd == 0 ? long.MaxValue : focusDateEnd };
            var sampleSets = DisconnectDatabase(range, 0).ToList();
            string Latency(float latency) => latency >= 0 ? latency.ToString(CultureInfo.InvariantCulture) : string.Empty;
            var csv = new StringBuilder();
            if (wideFormat)
            {
                var hosts = sampleSets.SelectMany(sampleSet => sampleSet.PublishGroup.Hosts.Select(hop => hop.Value))
                    .Where(host => host != Hosts.EmptyHost).Distinct().ToList();
                csv.AppendLine(string.Join(",", new[] { "Date" }.Concat(hosts.Select(host => host.IPAddress?.ToString()))));
                foreach (var sampleSet in sampleSets)
                    csv.AppendLine(string.Join(",", new[] { sampleSet.TraceDatime.ToString(dateFormat, CultureInfo.InvariantCulture) }
                        .Concat(hosts.Select(host => sampleSet.QuoteDrive(host, out var latency) ? Latency(latency) : string.Empty))));
                return csv.ToString();
            }
            csv.AppendLine("Date,Hop,IP,Host,Latency");
            foreach (var sampleSet in sampleSets)
                foreach (var hop in sampleSet.HostLatencies.OrderBy(hop => hop.Key))
                {
                    sampleSet.PublishGroup.Hosts.TryGetHost(hop.Key, out var host);
                    csv.AppendLine(string.Join(",", sampleSet.TraceDatime.ToString(dateFormat, CultureInfo.InvariantCulture), hop.Key,
                        host?.IPAddress?.ToString(), host?.HostName, Latency(hop.Value)));
                }
            return csv.ToString();
        }

        /// <summary>
        /// Writes the CSV of a range to a stream.
        /// </summary>
        public void JoinMenuItem(Stream csvDataStream, bool wideFormat, string dateFormat, ServerProvider focusRange)
        {
            var writer = new StreamWriter(csvDataStream, new UTF8Encoding(false), 4096, true);
            writer.Write(GetCsvString(wideFormat, dateFormat, focusRange?.Start ?? 0, focusRange?.End ?? 0));
            writer.Flush();
        }
    }
}
