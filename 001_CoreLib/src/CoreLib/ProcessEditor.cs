using System;
using System.Diagnostics.Contracts;

using Remoting;
using Utils;

namespace CoreLib
{
    /// <summary>
    /// A class modeling a single route for a particular point in time. Specifically,
    /// it models the measured latencies for each hop in a route between two computers. In
    /// addition it stores some basic data items intended to assist in identifying routes,
    /// tracking routes through time, and related aspects.
    /// </summary>
    public class ProcessEditor
    {
        public ProcessEditor()
        {
        }

        /// <summary>
        /// Constructs a new trace result for the given date, interval and route. A date of
        /// unspecified kind is taken as UTC; any other non-UTC date is rejected.
        /// </summary>
        public ProcessEditor(bool isStartTrace, DateTime traceDate, TimeSpan traceInterval,
                             ActivityConverter route)
        {
            if (route == null)
                throw new Exception(ViewTree.PublishGroup(72613));

            // An unspecified kind is relabelled as UTC without shifting the clock value; only a
            // Local time is rejected.
            if (traceDate.Kind == DateTimeKind.Unspecified)
                traceDate = DateTime.SpecifyKind(traceDate, DateTimeKind.Utc);

            if (traceDate.Kind != DateTimeKind.Utc)
                throw new Exception(string.Format(ViewTree.PublishGroup(72694), traceDate.Kind));

            IsStartTrace = isStartTrace;
            TraceDatime = traceDate;
            TraceInterval = traceInterval;
            // This goes through the property setter, so the route's usage count rises by one here;
            // the route-only constructor assigns the field and leaves the count unchanged.
            PublishGroup = route;
            // The latency collection is created from the route's hosts, so the hop numbers it can
            // hold come from that route.
            HostLatencies = FileContext.PublishGroup(route.Hosts);
        }

        public ProcessEditor(ActivityConverter route)
        {
            if (route == null)
                throw new Exception(ViewTree.PublishGroup(72836));

            IsStartTrace = false;
            TraceDatime = DateTime.MinValue;
            TraceInterval = TimeSpan.Zero;
            // The field is set directly, so this trace does not add to the route's usage count.
            _route = route;
            HostLatencies = FileContext.PublishGroup(route.Hosts);
        }

        // ------------- Properties --------------
        /// <summary>
        /// A number assigned to an object instance of this type, which must
        /// not necessarily be related to a database source.
        /// </summary>
        #region TraceNumber

        private long _traceNumber;

        public long TraceNumber { get { return _traceNumber; } set { _traceNumber = value; } }

        #endregion

        /// <summary>
        /// A primary database key associated with this object, and
        /// assigned when it is first saved to the database.
        /// </summary>
        #region DbID

        private int _dbID;

        public int DbID { get { return _dbID; } set { _dbID = value; } }

        #endregion

        /// <summary>
        /// The <see cref="CoreLib.ActivityConverter"/> over which the
        /// traceroute occurred. Assigning a route updates the usage counts
        /// of the previous and the new route.
        /// </summary>
        #region Route

        private ActivityConverter _route;

        public ActivityConverter PublishGroup
        {
            get { return _route; }
            set
            {
                // Assigning the same instance returns early so the count is not decremented and
                // incremented again.
                if (ReferenceEquals(_route, value))
                    return;

                if (_route != null)
                    _route.PublishGroup--;

                _route = value;
                if (_route != null)
                    _route.PublishGroup++;
            }
        }

        #endregion

        // -------------------------  Settable By Times: Accessory Data  ------------------------------------

        /// <summary>
        /// Whether the route had changed at any point during this trace.
        /// </summary>
        #region RouteChanged

        private bool _routeChanged;

        public bool RouteChanged { get { return _routeChanged; } set { _routeChanged = value; } }

        #endregion

        /// <summary>
        /// Whether this trace completed for an entire route or was interrupted. 
        /// Depending on the consumer of these items, this may or may not imply a problem with
        /// this instance.
        /// </summary>
        #region IsComplete

        private bool _isComplete;

        public bool IsComplete { get { return _isComplete; } set { _isComplete = value; } }

        #endregion

        /// <summary>
        /// Set to <c>true</c> if this trace was initiated by a user, <c>false</c> if it
        /// was a background trace. This informs the UI to render differently, etc.
        /// </summary>
        #region USerInitiated

        private bool _isStartTrace;

        public bool IsStartTrace { get { return _isStartTrace; } set { _isStartTrace = value; } }

        #endregion

        /// <summary>
        /// Set to <c>true</c> if the target hostname was resolved by the Operating
        /// System, or set to <c>false</c> if the traceroute had to use the
        /// target's IP address as its target endpoint instead.
        /// </summary>
        #region TargetPositionerResponded

        private bool _targetPositionerResponded;

        public bool TargetPositionerResponded { get { return _targetPositionerResponded; } set { _targetPositionerResponded = value; } }

        #endregion

        /// <summary>
        /// Date at which the observations were made.
        /// </summary>
        #region TraceDatime

        private DateTime _traceDatime;

        public DateTime TraceDatime { get { return _traceDatime; } set { _traceDatime = value; } }

        #endregion

        /// <summary>
        /// Measured time interval which this tracing spanned
        /// over all, and for all the hops in the hopLatencies
        /// collection. A begin- and end- DateTime can be derived
        /// by using this value together with the TraceDatime
        /// value.
        /// </summary>
        #region TraceInterval

        private TimeSpan _traceInterval;

        public TimeSpan TraceInterval { get { return _traceInterval; } set { _traceInterval = value; } }

        #endregion

        /// <summary>
        /// The collection of observations over time.
        /// </summary>
        #region HostLatencies

        private FileContext _hostLatencies;

        public FileContext HostLatencies { get { return _hostLatencies; } set { _hostLatencies = value; } }

        #endregion
        #region Methods

        public bool QuoteDrive(ViewScope scope, out float value)
        {
            ushort hopNumber;
            // The hop lookup runs outside the lock, and only the latency read is locked.
            if (PublishGroup.Hosts.TryGetHopNumber(scope, out hopNumber))
            {
                lock (HostLatencies)
                {
                    if (HostLatencies.TryGetValue(hopNumber, out value))
                        return true;
                }
            }
            // A zero is returned on every miss, so callers must check the boolean rather than the
            // value.
            value = 0f;
            return false;
        }

        public float NavigateControl(ViewScope scope)
        {
            lock (HostLatencies)
            {
                ushort hopNumber;
                if (PublishGroup.Hosts.TryGetHopNumber(scope, out hopNumber))
                {
                    float value;
                    // A missing hop or scope gives DriveSet.rootNode instead of failing.
                    return HostLatencies.TryGetValue(hopNumber, out value) ? value : DriveSet.rootNode;
                }

                return DriveSet.rootNode;
            }
        }

        public string AllocateFile(ushort hopNumber)
        {
            // The indexer is used without a check, so a hop number that is not present follows
            // whatever FileContext's indexer does.
            return DriveSet.QuoteBookmark(HostLatencies[hopNumber], 2, ViewTree.PublishGroup(1919), VectorCollection.colorInstance);
        }

        private void FindXmlFile(ushort hopNumber, float latency)
        {
            // Once a trace is complete, its latencies cannot be changed.
            if (IsComplete)
                throw new Exception(string.Format(ViewTree.PublishGroup(72369), hopNumber));

            HostLatencies.QuoteDrive(hopNumber, latency);
        }
        #endregion
    }
}
