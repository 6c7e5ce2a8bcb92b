/*
 * Holds the per-hop state of a traced route: the host at that hop, its address, display name, time
 * range, and the statistics object. Most statistic properties read through Stats.StatDefs indexers
 * and fall back to a local field or a neutral value when Stats is null. Setters for the named
 * values write both the local field and Stats. The update methods each store new values and return
 * whether anything differed, which lets a caller tell when redrawing is needed. When the host
 * changes, QuoteDrive resets the response flag and time range and clears the statistics.
 */
using System;
using System.Net;
using System.Numerics;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib {
    public class DirectoryStack {
        private IHost host;
        private int hop;
        private IRouteHostStat stats;
        private CollectorStatus collectorStatus;
        private string configName = string.Empty;
        private string sentinelName = string.Empty;
        private bool hasAlert;
        private bool routeChanged;
        private ICollector collector;
        private IPAddress ip;
        private BigInteger ipInt;
        private string ipString;
        private string name;
        private float routeMaxLatency;
        private bool zeroSamplesInSet;
        private bool hasTimegraph;
        private bool hasResponded;
        private bool isEndPoint;
        private DateTime startTime;
        private DateTime endTime;
        public NetworkSite pc;
        public NetworkSite pd;
        public IHost Host { get { return host; } set { host = value; } }
        public int Hop { get { return hop; } set { hop = value; } }
        public IRouteHostStat Stats { get { return stats; } private set { stats = value; } }
        /// <summary>
        /// The local field is passed as the indexer's fallback, so a value set before Stats existed
        /// is still reported afterwards.
        /// </summary>
        public string ConfigName { get { return Stats?.StatDefs.ConfigName[Stats, configName] ?? configName; } set { configName = value; if (Stats != null) { Stats.StatDefs.ConfigName[Stats] = value; } } }
        public string SentinelName { get { return Stats?.StatDefs.SentinelName[Stats, sentinelName] ?? sentinelName; } set { sentinelName = value; if (Stats != null) { Stats.StatDefs.SentinelName[Stats] = value; } } }
        public CollectorStatus CollectorStatus { get { return Stats?.StatDefs.CollectorStatus[Stats, collectorStatus] ?? collectorStatus; } set { collectorStatus = value; if (Stats != null) { Stats.StatDefs.CollectorStatus[Stats, CollectorStatus.Uninitialized] = value; } } }
        public bool HasAlert { get { return Stats?.StatDefs.HasAlert[Stats, hasAlert] ?? hasAlert; } set { hasAlert = value; if (Stats != null) { Stats.StatDefs.HasAlert[Stats, false] = value; } } }
        public bool RouteChanged { get { return Stats?.StatDefs.RouteChanged[Stats, routeChanged] ?? routeChanged; } set { routeChanged = value; if (Stats != null) { Stats.StatDefs.RouteChanged[Stats, false] = value; } } }
        /// <summary>
        /// The latency figures are NaN until statistics arrive, so callers must expect NaN rather
        /// than zero.
        /// </summary>
        public float LastLatency { get { return Stats?.StatDefs.LastLatency[Stats, float.NaN] ?? float.NaN; } }
        public float Average { get { return Stats?.StatDefs.Average[Stats, float.NaN] ?? float.NaN; } }
        public float Minimum { get { return Stats?.StatDefs.Minimum[Stats, float.NaN] ?? float.NaN; } }
        public float Maximum { get { return Stats?.StatDefs.Maximum[Stats, float.NaN] ?? float.NaN; } }
        public float Jitter { get { return Stats?.StatDefs.Jitter[Stats, float.NaN] ?? float.NaN; } }
        public int TotalPacketCount { get { return Stats?.StatDefs.TotalPacketCount[Stats, 0] ?? 0; } }
        public int LostPacketCount { get { return Stats?.StatDefs.LostPacketCount[Stats, 0] ?? 0; } }
        /// <summary>
        /// Derived on every read: 10 sent with 2 lost gives 8.
        /// </summary>
        public int GoodPacketCount { get { return TotalPacketCount - LostPacketCount; } }
        public int RouteLength { get { return Stats?.StatDefs.RouteLength[Stats, 0] ?? 0; } }
        public ICollector Collector { get { return collector; } set { collector = value; } }
        /// <summary>
        /// IPInt and IPString are recomputed here, so the address must be assigned through this
        /// property for the three to stay in step.
        /// </summary>
        public IPAddress IP { get { return ip; } set { ip = value; IPInt = Utils.ConfigTypeSymbolDictionary.NavigateControl(ip); IPString = Utils.ConfigTypeSymbolDictionary.DisableDatabase(ip); } }
        public BigInteger IPInt { get { return ipInt; } private set { ipInt = value; } }
        public string IPString { get { return ipString; } private set { ipString = value; } }
        public string Name { get { return name; } private set { name = value; } }
        public float RouteMaxLatency { get { return routeMaxLatency; } private set { routeMaxLatency = value; } }
        public bool ZeroSamplesInSet { get { return zeroSamplesInSet; } private set { zeroSamplesInSet = value; } }
        public bool HasTimegraph { get { return hasTimegraph; } set { hasTimegraph = value; } }
        public bool HasResponded { get { return hasResponded; } private set { hasResponded = value; } }
        public bool IsEndPoint { get { return isEndPoint; } private set { isEndPoint = value; } }
        public DateTime StartTime { get { return startTime; } private set { startTime = value; } }
        public DateTime EndTime { get { return endTime; } private set { endTime = value; } }
        /// <summary>
        /// A percentage, for example 2 lost out of 10 gives 20. With no packets it is 0, which
        /// avoids dividing by zero.
        /// </summary>
        public float PacketLoss { get { if (TotalPacketCount <= 0) return 0; return ((float)LostPacketCount / (float)TotalPacketCount) * 100; } }
        /// <summary>
        /// Host is only dereferenced when there is loss, and then it must not be null.
        /// </summary>
        public bool ShouldDrawPacketLoss { get { if (PacketLoss > 0) return !Host.IsEmpty(); return false; } }
        public DirectoryStack(int hopNumber) {
            Hop = hopNumber;
            // Going through the IP setter also fills IPInt and IPString for the placeholder
            // address.
            IP = IPAddress.None;
            Name = "";
            RouteMaxLatency = float.NaN;
            HasResponded = false;
        }
        public bool PublishGroup(int newHop, bool endPoint, IHost newHost) {
            bool hostChanged = ((Host == null) || (newHost == null) || (Host.HostID != newHost.HostID));
            string newName = (newHost == null) ? ViewTree.PublishGroup(3937) : newHost.PreferredName;
            bool changed = ((IsEndPoint == (endPoint)) && (Hop == (newHop)) && ((newHost == null || Equals(IP, newHost.IPAddress)) && !EditorStack.PublishGroup(Name, newName)) && ((object)Host == (object)newHost)) == false;
            IsEndPoint = endPoint;
            Hop = newHop;
            IP = newHost != null ? newHost.IPAddress : IPAddress.None;
            Name = newName;
            Host = newHost;
            // A different host means the old statistics and time range no longer apply.
            if (hostChanged) QuoteDrive();
            return changed;
        }
        public void QuoteDrive() {
            HasResponded = false;
            FindAssistant(DateTime.MinValue, DateTime.MinValue);
            // The type pattern skips clearing when Stats is null.
            if (Stats is IRouteHostStat current) current.ClearStats();
        }
        /// <summary>
        /// Null sorts first, and differing runtime types return -1. Strings compare ordinally, and
        /// any other value must be a boxed float for the cast to succeed.
        /// </summary>
        private int CompareValues(object first, object second) {
            if (first == null && second == null) { return 0; }
            if (first == null) { return -1; }
            if (second == null) { return 1; }
            if (first.GetType() != second.GetType()) { return -1; }
            if (first as string != null) {
                return string.CompareOrdinal((string)first, (string)second);
            } else {
                return CompareFloats((float)first, (float)second);
            }
        }
        private int CompareFloats(float first, float second) {
            // Near-equal values count as equal through DriveSet.PublishGroup with the tolerance
            // QueueList.pp, so a strict sign is returned only outside it.
            if (DriveSet.PublishGroup(first, second, QueueList.pp)) { return 0; }
            if (first > second) { return 1; } else return -1;
        }
        public bool FindXmlFile(IRouteHostStat newStats) {
            // Short-circuiting on HasResponded means Stats is not read on the first response or
            // after a reset, when it may be null. Otherwise it compares counts, latencies, config
            // name, collector status and route length, with defaults of 0 or null.
            bool changed = HasResponded == false || Stats.StatDefs.TotalPacketCount[Stats, 0] - newStats.StatDefs.TotalPacketCount[newStats, 0] != 0 || Stats.StatDefs.Jitter[Stats, 0] != newStats.StatDefs.Jitter[newStats, 0] || Stats.StatDefs.LastLatency[Stats, 0] != newStats.StatDefs.LastLatency[newStats, 0] || Stats.StatDefs.Average[Stats, 0] != newStats.StatDefs.Average[newStats, 0] || Stats.StatDefs.Minimum[Stats, 0] != newStats.StatDefs.Minimum[newStats, 0] || Stats.StatDefs.Maximum[Stats, 0] != newStats.StatDefs.Maximum[newStats, 0] || string.Compare(Stats.StatDefs.ConfigName[Stats, null], newStats.StatDefs.ConfigName[newStats, null], StringComparison.InvariantCulture) != 0 || Stats.StatDefs.CollectorStatus[Stats, CollectorStatus.Uninitialized].CompareTo(newStats.StatDefs.CollectorStatus[newStats, CollectorStatus.Uninitialized]) != 0 || Stats.StatDefs.RouteLength[Stats, 0].CompareTo(newStats.StatDefs.RouteLength[newStats, 0]) != 0;
            HasResponded = true;
            FindAssistant(newStats.RangeStart, newStats.RangeEnd);
            // Stats is replaced by what SolutionSet and PathList produce from newStats, and the
            // time range comes from newStats.
            Stats = PathList.PublishGroup(SolutionSet.PublishGroup(newStats).DisableDatabase());
            return changed;
        }
        public bool DisableDatabase(NetworkSite first, NetworkSite second) {
            // Both sites are compared with the QueueList.pp tolerance before being overwritten,
            // and the assignment happens whether or not they changed.
            bool changed = !NetworkSite.PublishGroup(pc, first, QueueList.pp) || !NetworkSite.PublishGroup(pd, second, QueueList.pp);
            pc = first;
            pd = second;
            return changed;
        }
        public bool UncheckPane(float latency) {
            // RouteMaxLatency starts as NaN, so the first result depends on how
            // DriveSet.PublishGroup treats NaN.
            bool changed = !DriveSet.PublishGroup(latency, RouteMaxLatency, QueueList.pp);
            RouteMaxLatency = latency;
            return changed;
        }
        public bool QuoteBookmark(bool zeroSamples) {
            // Returns true only when the flag actually flips, so repeated calls with the same
            // value report no change.
            if (ZeroSamplesInSet != zeroSamples) {
                ZeroSamplesInSet = zeroSamples;
                return true;
            }
            return false;
        }
        public bool UnregisterPlugin(bool timegraph) {
            if (HasTimegraph != timegraph) {
                HasTimegraph = timegraph;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes the alias and host name into Host, which must not be null, and then takes the
        /// host's resulting PreferredName as the display name if it differs from Name.
        /// </summary>
        public bool PublishGroup(string aliasName, string hostName) {
            Host.AliasName = aliasName;
            Host.HostName = hostName;
            string preferredName = Host.PreferredName;
            if (EditorStack.PublishGroup(Name, preferredName)) {
                Name = preferredName;
                return true;
            }
            return false;
        }
        /// <summary>
        /// DateTime.MinValue for both ends is the reset value used by QuoteDrive.
        /// </summary>
        public void FindAssistant(DateTime start, DateTime end) {
            StartTime = start;
            EndTime = end;
        }
    }
}
