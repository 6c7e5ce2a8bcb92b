/*
 * Keeps per-hop trace results for one route: an array of SolutionFactory entries (address plus
 * latest round-trip time) indexed by hop, with flags the caller sets as probing goes on. The
 * constructor sizes the array from a ttl. It marks the target hop and probe result as unset with
 * the values 65535 and NaN, which FinalDestinationHopFound,
 * FinalDestinationHopProbeResultRequired, Finished and FinalDestinationHopIndex all read.
 * ResizeHopsArray and MoreHops grow or cut the array later. GetHops and Close reach the host data
 * through Trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Seldevel.Model;

namespace CoreLib
{
    public class ConditionFactory
    {
        private bool _packetsWereRefused;
        private bool _createdNewRoute;
        private SolutionFactory[] _results;
        private ushort _targetPositioningHop;
        private float _targetProbeResult;
        private bool _reportedFinalDestination;
        private ActivityConverter _matchingRoute;
        private ProcessEditor _trace;
        private bool _addedToEntities;
        private bool _doingRouteDiscovery;

        /// <summary>
        /// Results gets one slot per ttl value, so a ttl of 0 gives an empty array.
        /// </summary>
        public ConditionFactory(ProcessEditor route, ActivityConverter converter, ushort ttl, bool doingRouteDiscovery)
        {
            Results = new SolutionFactory[ttl];
            Trace = route;
            TargetProbeResult = float.NaN;
            MatchingRoute = converter;
            TargetPositioningHop = 65535;
            DoingRouteDiscovery = doingRouteDiscovery;
        }

        /// <summary>
        /// This is public and writable, so changing it moves the length that DestinationUnreachable
        /// compares against for every instance; with the default of 63 that length is 64.
        /// </summary>
        public static int MaxHops = 63;

        public ushort FinalDestinationHopIndex
        {
            get
            {
                // Scans down from the last index that DiskEditor.PublishGroup(Results) gives. The
                // first match is the highest hop with a result that fails DriveSet.NavigateControl
                // on its round-trip time and sits at or before TargetPositioningHop. While that is
                // still 65535 the bound excludes nothing. No match returns 0, the same as a match
                // at hop 0.
                for (int i = (int)DiskEditor.PublishGroup(Results) - 1; i >= 0; i--)
                {
                    if (Results[i] != null && !DriveSet.NavigateControl(Results[i].LatestRoundTripTime) && i <= TargetPositioningHop)
                    {
                        return (ushort)i;
                    }
                }

                return 0;
            }
        }

        public bool PacketsWereRefused
        {
            get { return _packetsWereRefused; }
            set { _packetsWereRefused = value; }
        }

        public bool DestinationUnreachable => DiskEditor.PublishGroup(Results) == MaxHops + 1;

        public bool Finished
        {
            get
            {
                // If we've found the final destination and have its probe result, we're done once all the hops up to it are known
                if (FinalDestinationHopFound && FinalDestinationHopProbeResultRequired)
                {
                    // Only slots below TargetPositioningHop are checked: with 5, indices 0 to 4
                    // must be filled and index 5 itself is not checked.
                    for (int i = 0; i < TargetPositioningHop; i++)
                    {
                        if (Results[i] == null)
                        {
                            return false;
                        }
                    }

                    return true;
                }

                // Otherwise every slot must be filled, and an empty array counts as finished.
                return Results.All(s => s != null);
            }
        }

        public int CountHops(System.Net.IPAddress ipAddress)
        {
            // Null slots are skipped, and the object cast picks the Equals(object) overload.
            return Results.Count(s => s != null && s.IpAddress.Equals((object)ipAddress));
        }

        public bool CreatedNewRoute
        {
            get { return _createdNewRoute; }
            set { _createdNewRoute = value; }
        }

        public bool FinalDestinationHopFound => TargetPositioningHop != 65535;

        public bool FinalDestinationHopProbeResultRequired => !float.IsNaN(TargetProbeResult);

        public SolutionFactory[] Results
        {
            get { return _results; }
            private set { _results = value; }
        }

        public FileContext Settings => Trace.HostLatencies;

        public ushort TargetPositioningHop
        {
            get { return _targetPositioningHop; }
            set { _targetPositioningHop = value; }
        }

        public float TargetProbeResult
        {
            get { return _targetProbeResult; }
            set { _targetProbeResult = value; }
        }

        public bool ReportedFinalDestination
        {
            get { return _reportedFinalDestination; }
            set { _reportedFinalDestination = value; }
        }

        public ActivityConverter SessionSettings => Trace.PublishGroup;

        public ActivityConverter MatchingRoute
        {
            get { return _matchingRoute; }
            set { _matchingRoute = value; }
        }

        public ProcessEditor Trace
        {
            get { return _trace; }
            private set { _trace = value; }
        }

        public bool AddedToEntities
        {
            get { return _addedToEntities; }
            set { _addedToEntities = value; }
        }

        public bool DoingRouteDiscovery
        {
            get { return _doingRouteDiscovery; }
            private set { _doingRouteDiscovery = value; }
        }

        /// <summary>
        /// Sizes relative to the count that DiskEditor.PublishGroup(Results) returns, so a negative
        /// amount shrinks the array; Array.Resize keeps existing entries and fills new slots with
        /// null.
        /// </summary>
        public void ResizeHopsArray(int amount)
        {
            var copy = Results;
            Array.Resize(ref copy, (int)DiskEditor.PublishGroup(Results) + amount);
            Results = copy;
        }

        /// <summary>
        /// Sets an absolute length of amount + 1 so that index amount exists: MoreHops(10) gives 11
        /// slots and drops any entries past index 10.
        /// </summary>
        public void MoreHops(int amount)
        {
            var copy = Results;
            Array.Resize(ref copy, amount + 1);
            Results = copy;
        }

        /// <summary>
        /// Settings and SessionSettings are both read through Trace at call time, so this uses
        /// whatever Trace holds now.
        /// </summary>
        public void Close()
        {
            Settings.AllocateFile(SessionSettings.Hosts);
        }

        /// <summary>
        /// A mutable per-hop record; a null slot in Results means that hop has no result yet.
        /// </summary>
        public class SolutionFactory
        {
            public System.Net.IPAddress IpAddress;
            public float LatestRoundTripTime;
        }

        public List<ViewScope> GetHops(IPAddress address)
        {
            List<ViewScope> stats = new List<ViewScope>();
            // Starts at 1, so hop 0 is never returned, and checks HasHostAtHop before indexing
            // Hosts, so matching hops without a host entry are skipped.
            for (ushort i = 1; i < DiskEditor.PublishGroup(Results); i++)
            {
                if (Results[i] != null)
                    if (Results[i].IpAddress.Equals(address))
                        if (SessionSettings.Hosts.HasHostAtHop(i))
                            stats.Add(SessionSettings.Hosts[i]);
            }
            return stats;
        }
    }
}
