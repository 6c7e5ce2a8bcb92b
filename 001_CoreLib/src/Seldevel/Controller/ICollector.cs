using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Seldevel.Controller;

/// <summary>
/// Represents a single trace to a target, and is the basic building block of the WirehogClient API.  
/// This class contains all of the data necessary to run a trace to a target and record the results of the trace.  
/// A Collector can also be saved to a session file so that it can be reloaded at a later time.  
/// </summary>
public interface ICollector
{
    /// <summary>
    /// Gets the host that is being traced to
    /// </summary>
    IHost TargetHost { get; }

    /// <summary>
    /// Gets the internally used ID that uniquely identifies this collector
    /// </summary>
    string CollectorID { get; }

    /// <summary>
    /// ID of the session that owns this collector.
    /// </summary>
    string SessionID { get; }

    /// <summary>
    /// String ID of the probe. The hub uses the separate long ID that follows.
    /// </summary>
    string SentinelID { get; }

    long HubSentinelID { get; }

    /// <summary>
    /// The target as it was first entered, before any change to the target host.
    /// </summary>
    string OriginalTarget { get; }

    /// <summary>
    /// Time the collector first started.
    /// </summary>
    DateTime FirstStartedAt { get; }

    /// <summary>
    /// Property form of the full-route flag. IsTracingToFullRoute is the method form.
    /// </summary>
    bool IsTracingFullRoute { get; }

    /// <summary>
    /// Tells the caller whether every sample must be aggregated.
    /// </summary>
    bool RequiresEntireDataAggregation();

    /// <summary>
    /// Raised when a host's alert flag changes.
    /// </summary>
    event CoreLib.MenuItemSerializer HostHasAlertChanged;

    /// <summary>
    /// Raised for each traced hop.
    /// </summary>
    event CoreLib.AspectConverter TraceHopEvent;

    event CoreLib.CommandHelper StatusChanged;

    event CoreLib.ConfigToken PersistenceModeChanged;

    event CoreLib.MemorySite DynamicDnsModeChanged;

    event CoreLib.ConditionService CommentsChanged;

    event CoreLib.DiskFactory HostNameChanged;

    event CoreLib.DatabaseToken ConfigurationChanged;

    event CoreLib.StreamDesigner TraceIntervalChanged;

    event CoreLib.ProjectInfo FinalHopOnlyChanged;

    event CoreLib.ProjectInvoker TargetHostChanged;

    /// <summary>
    /// Async and sync forms of the same read. Pick the one that suits the caller's thread.
    /// </summary>
    Task<SessionPersistenceMode> GetPersistenceModeAsync();
    SessionPersistenceMode GetPersistenceMode();
    /// <summary>
    /// Returns a Task, so await it before assuming the new mode has taken effect.
    /// </summary>
    Task SetPersistenceMode(SessionPersistenceMode newMode);

    void SetDynamicDnsMode(DynamicDnsMode newMode);

    bool IsTracingToFullRoute();

    /// <summary>
    /// Checks the alert flag for a single host ID.
    /// </summary>
    bool HostHasAlert(int hostID);

    /// <summary>
    /// Setting this flag is expected to raise HostHasAlertChanged.
    /// </summary>
    void SetHostHasAlert(int hostID, bool hasAlert);

    /// <summary>
    /// Sync form of GetStatusAsync.
    /// </summary>
    CollectorStatus GetStatus();
    
    Task<CollectorStatus> GetStatusAsync();

    string GetSentinelName();

    Task<string> GetSentinelNameAsync();

    /// <summary>
    /// The flag tells the collector that every collector is closing, not just this one. Returns the
    /// resulting status.
    /// </summary>
    CollectorStatus Close(bool allCollectorsClosing);

    /// <summary>
    /// Returns the status after the start.
    /// </summary>
    CollectorStatus Start();

    /// <summary>
    /// Returns the status after the pause.
    /// </summary>
    CollectorStatus Pause();

    /// <summary>
    /// The flag chooses between disabling and restoring. The AdminPaused status belongs to this
    /// path.
    /// </summary>
    CollectorStatus AdminAppropriation(bool disable);

    IList<IComment> GetComments();

    /// <summary>
    /// The action chooses what happens to the comment. The result is the comment that was affected.
    /// </summary>
    IComment UpdateComment(IComment comment, CommentAction action);

    IHost GetTargetHost();

    /// <summary>
    /// Looks up one host by its int ID.
    /// </summary>
    IHost GetHost(int hostID);

    /// <summary>
    /// Returns an int ID for an address. What comes back when nothing matches is up to the
    /// implementation.
    /// </summary>
    int FindHostByIP(System.Net.IPAddress ip);

    string GetOriginalTargetWithAlias();

    /// <summary>
    /// Looks up several hosts in one call.
    /// </summary>
    IHost[] GetHosts(int[] hostIDs);

    /// <summary>
    /// The configuration name, as opposed to its ID in GetConfigurationID.
    /// </summary>
    string GetConfigurationName();

    Task<string> GetConfigurationNameAsync();

    /// <summary>
    /// Takes the configuration ID, not the name.
    /// </summary>
    void SetConfiguration(string configID);

    /// <summary>
    /// Turns full-route tracing on or off. The comment is optional and null by default.
    /// </summary>
    void AdjustRoute(bool showFullRoute, CoreLib.OutlineDictionary comment = null);

    string GetConfigurationID();

    Task<string> GetConfigurationIDAsync();

    /// <summary>
    /// Setting the interval is expected to raise TraceIntervalChanged.
    /// </summary>
    void SetTraceInterval(TimeSpan interval);

    Task<TimeSpan> GetTraceIntervalAsync();

    TimeSpan GetTraceInterval();

    /// <summary>
    /// The time range that the collector's data covers.
    /// </summary>
    Seldevel.Common.IDateTimeRange GetDataTemporals();

    /// <summary>
    /// Loads samples between the two times, plus extra samples before the start, and stops at the
    /// maximum count.
    /// </summary>
    void EnsureSampleRangeLoaded(DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad = -1);

    /// <summary>
    /// Average latency to the target over the given window.
    /// </summary>
    float GetTargetHostAverageLatency(DateTime startTime, DateTime endTime);

    /// <summary>
    /// Whether the collector has been saved.
    /// </summary>
    bool HasBeenPersisted();

    /// <summary>
    /// Stats for the chosen hosts only. The next method covers the whole trace.
    /// </summary>
    Seldevel.Model.IRouteHostStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs);

    Seldevel.Model.IRouteHostStats GetTraceStats(DateTime startDatime, DateTime endDatime, int[] StatDefIDs);

    /// <summary>
    /// The ID ties the save to a progress loader.
    /// </summary>
    void PersistEntities(string progressLoaderID);

    /// <summary>
    /// Buckets samples into points that each span ticksPerPoint ticks. For example, one minute is
    /// 600,000,000 ticks. Jitter is optional.
    /// </summary>
    Seldevel.Model.IDataPointBuckets GetDataPointBuckets(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter);

    /// <summary>
    /// Finds a comment near the given date, within maxDiffMinutes of it.
    /// </summary>
    IComment GetComment(DateTime date, double maxDiffMinutes);

    /// <summary>
    /// Event source for a single host.
    /// </summary>
    IHostEvents GetHostEvents(int hostID);

    /// <summary>
    /// Resolves a host's DNS name again.
    /// </summary>
    void ReResolveDnsName(int hostID);

    /// <summary>
    /// Renaming a host is expected to raise HostNameChanged.
    /// </summary>
    void RenameHost(int hostID, string newName);

    /// <summary>
    /// Carries notice text meant for the user interface.
    /// </summary>
    event Action<string> UINotice;

    /// <summary>
    /// Reports a failure message to the collector; true when the collector has taken it.
    /// </summary>
    bool GenerateException(string message);

    /// <summary>
    /// The focus bounds are longs rather than DateTimes, and the date format applies to the output
    /// text.
    /// </summary>
    string GetCsvString(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd);

    /// <summary>
    /// Progress reporting is optional and null by default.
    /// </summary>
    void ProcessSampleSetAggregation(ProgressInfo progressInfo = null);
}
