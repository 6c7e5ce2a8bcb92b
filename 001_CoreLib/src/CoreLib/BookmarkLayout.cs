/*
 * Runs repeated route traces toward a single target host and turns each packet reply into an
 * updated route. DisableDatabase picks how many hops to probe from outstanding or completed
 * traces, registers a ConditionFactory keyed by the trace's UTC time, and queues one packet per
 * hop through the collector interface. It then schedules its own next run through a StreamTable
 * whose Callback is DisableDatabase. UnregisterPlugin applies each reply to its outstanding trace
 * and copies intermediate hop results to other outstanding traces. When a trace is Finished, it
 * either queues packets for further hops or stores the route, drops the trace from the outstanding
 * set and raises the completion events. Compound changes to outstanding traces happen under
 * lock(_config), the recent-route list has its own lock, and hop updates are sent through ayf
 * after the lock is released.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Seldevel.Model;
using Seldevel.Controller;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    /// <summary>
    /// DisableDatabase and UnregisterPlugin share the outstanding-trace map and the trace counters,
    /// so both make their decisions under lock(_config) and publish outside it.
    /// </summary>
    public class BookmarkLayout
    {
        /// <summary>
        /// Raised once for each trace that reaches completion in UnregisterPlugin, with the
        /// finished trace and whether storing it created a new route; it is raised after
        /// NavigateControl.
        /// </summary>
        public event MemoryEditor PublishGroup;
        /// <summary>
        /// Receives any exception caught in DisableDatabase or UnregisterPlugin. It is invoked
        /// without a null check, so a subscriber must be attached before either method runs.
        /// </summary>
        public event Action<Exception> QuoteDrive;
        /// <summary>
        /// Raised with this instance and the completed trace, after the route has been moved to the
        /// end of the recent-route list.
        /// </summary>
        public event EventHandler<ProcessEditor> NavigateControl;

        /// <summary>
        /// When set, DisableDatabase calls it with a QueueEditor carrying the new trace's time and
        /// interval. This happens after the trace is created and before the trace is registered or
        /// its packets are queued.
        /// </summary>
        public SymbolSettings aye;
        /// <summary>
        /// Receives one StoreLoader per published hop update; while it is null, PublishHopUpdate
        /// returns at once and nothing is sent.
        /// </summary>
        public AspectConverter ayf;

        #region Private Data Members

        /// <summary>
        /// Outstanding traces keyed by their UTC trace time. An entry is added by DisableDatabase
        /// and removed when the trace completes or an IsIgnore packet arrives. TryAdd does nothing
        /// on a duplicate key, so a second trace with the same time is not tracked, and replies
        /// carrying that time update the first.
        /// </summary>
        private readonly ConcurrentDictionary<DateTime, ConditionFactory> _tracesBeingProcessed = new ConcurrentDictionary<DateTime, ConditionFactory>();
        private readonly Func<CollectorSettings> _getCollectorSettings;
        private readonly TreeNodeInvoker _config;
        private readonly Hosts _hosts;
        private readonly DirectoryManager _collectorDatabaseInterface;
        private readonly string _collectorID;
        /// <summary>
        /// Recently completed routes, ordered oldest first with the most recently used at the end.
        /// ClearMenuItem keeps the list at 100 entries or fewer, and every access here locks the
        /// list itself.
        /// </summary>
        private readonly List<ActivityConverter> _recentRoutes;
        private readonly Func<CollectorStatus> _getCollectorStatus;
        /// <summary>
        /// Called again each time it is needed, so a changed interval takes effect on the next
        /// trace and on the next scheduled run.
        /// </summary>
        private readonly Func<TimeSpan> _getTraceInterval;
        private readonly Func<bool> _getUserDataCollection;
        private readonly FormEventArgs _routeDatabaseInterface;
        /// <summary>
        /// Host IDs last attached to a hop update, plus the trace time they came from. Together
        /// they let PublishHopUpdate send RouteHosts only when the list changes.
        /// </summary>
        private int[] _lastRouteHostIds;
        private DateTime _lastRouteHostsTime;
        /// <summary>
        /// Time of the last trace extended because several earlier traces took the same route
        /// without reaching the target. It starts at construction time, so the 15-second spacing in
        /// UnregisterPlugin is counted from then.
        /// </summary>
        private DateTime _lastDeferredTrace = DateTime.UtcNow;
        /// <summary>
        /// Makes the first trace this instance creates a start trace, whatever the caller passes.
        /// </summary>
        private bool _isFirstTrace = true;
        /// <summary>
        /// Set by AllocateFile. Once it is true, DisableDatabase no longer schedules a follow-up
        /// run, but packets already queued and their replies are still processed.
        /// </summary>
        private bool _stopScheduling;
        private bool _finalHopOnly;

        #endregion

        #region Public Methods

        /// <summary>
        /// Keeps every argument by reference. recentRoutes is the same list object the caller
        /// passed, and ClearMenuItem reorders it in place under lock(recentRoutes).
        /// </summary>
        public BookmarkLayout(TreeNodeInvoker config, Hosts hosts, List<ActivityConverter> recentRoutes,
            DirectoryManager collectorDatabaseInterface, string collectorID, FormEventArgs routeDatabaseInterface,
            Func<TimeSpan> getTraceInterval, Func<CollectorStatus> getCollectorStatus, Func<CollectorSettings> getCollectorSettings, Func<bool> userDataCollection, CancellationToken cancellationToken)
        {
            _routeDatabaseInterface = routeDatabaseInterface;
            _getTraceInterval = getTraceInterval;
            _getCollectorStatus = getCollectorStatus;
            _recentRoutes = recentRoutes;
            _config = config;
            _collectorDatabaseInterface = collectorDatabaseInterface;
            _collectorID = collectorID;
            _getCollectorSettings = getCollectorSettings;
            _hosts = hosts;
            _getUserDataCollection = userDataCollection;
        }

        #endregion

        /// <summary>
        /// Stops the self-scheduling chain: the run already in progress still queues its packets,
        /// but it schedules no further run.
        /// </summary>
        public void AllocateFile()
        {
            _stopScheduling = true;
        }

        #region Private Methods

        /// <summary>
        /// Creates a ProcessEditor timed at traceDateTimeUtc and rejects any DateTime whose Kind is
        /// not Utc. The trace is a start trace when requested, and also for the first trace ever
        /// created here.
        /// </summary>
        private ProcessEditor CreateTrace(ActivityConverter lastTrace, DateTime traceDateTimeUtc, TimeSpan traceInterval, bool isStartTrace = false)
        {
            if (traceDateTimeUtc.Kind != DateTimeKind.Utc)
            {
                throw new Exception(string.Format(@"Expected to receive UTC DateTime, but received {0}! What gives???", traceDateTimeUtc.Kind));
            }

            // Example: on the first call with isStartTrace false the trace is still a start trace;
            // on later calls only isStartTrace decides.
            ProcessEditor trace = new ProcessEditor(_isFirstTrace || isStartTrace, traceDateTimeUtc, traceInterval, lastTrace);
            _isFirstTrace = false; //first trace was Started, if we needed it to be a Start Trace then it is done now
            return trace;
        }

        /// <summary>
        /// Set once a user-data-collection trace is built. While true, the next ordinary trace
        /// skips the scan of completed traces and probes the full MaxHops + 1 hops.
        /// </summary>
        private bool _lastTraceWasFinalHopOnly {
            get { return _finalHopOnly; }
            set { _finalHopOnly = value; }
        }

        /// <summary>
        /// Builds one trace, queues its packets and schedules the next run. The current UTC time
        /// becomes the trace time; traceDateTimeUtc only feeds the 10-second check that can turn
        /// this into a start trace. timeToNextTrace replaces the inter-hop delay when that delay
        /// fails its check against zero.
        /// </summary>
        public void DisableDatabase(TimeSpan timeToNextTrace, bool isStartTrace, DateTime traceDateTimeUtc)
        {
            try
            {
                // Settings are read once, so every packet of this trace uses the same values.
                CollectorSettings settings = _getCollectorSettings();
                bool isDataCollectionTrace = false;

                //check how far the requested trace time is from now
                if (ComponentResolver.PublishGroup(RegistryQueue.PublishGroup(DateTime.UtcNow, traceDateTimeUtc), TimeSpan.FromSeconds(10)))
                {
                    isDataCollectionTrace = true;
                }
                
                PacketInformation[] packets;
                ProcessEditor trace;
                ActivityConverter matchingRoute = null;
                // Taken once so the trace time, the dictionary key and every packet's trace time
                // all match.
                DateTime now = DateTime.UtcNow;

                int hopsToTrace = 0;
                bool autoCalcHopsToTrace = false;
                TimeSpan sleepDelay;
                // Holding the same lock as UnregisterPlugin means a reply cannot move a trace's
                // TargetPositioningHop, or the sample sets, while the hop count is being chosen.
                lock (_config)
                {
                    ActivityConverter activeRoute = null;

                    //Find the hop where the target responded in an outstanding trace
                    foreach (KeyValuePair<DateTime, ConditionFactory> kvp in _tracesBeingProcessed) {
                        if (kvp.Value.FinalDestinationHopFound) {
                            hopsToTrace = kvp.Value.TargetPositioningHop + 1;
                            break;
                        }
                    }

                    // Read under the lock, so the hop count and the route chosen below agree on
                    // one value.
                    bool userDataCollection = _getUserDataCollection();

                    if (hopsToTrace == 0)
                    {
                        // didn't find it in the loop above, so use the most recent completed trace instead
                        if (!_lastTraceWasFinalHopOnly)
                        {
                            // Walks the sample sets from newest to oldest and stops at the first
                            // complete one. Its last hop number plus one becomes the hop count;
                            // for example, a last hop of 11 gives 12.
                            for (int i = _config.SampleSets.Count - 1; i >= 0; i--) {
                                if (hopsToTrace == 0) {
                                    if (_config.SampleSets.IncreasePane[i].PublishGroup.IsComplete) {
                                        activeRoute = _config.SampleSets.IncreasePane[i].PublishGroup;
                                        hopsToTrace = activeRoute.Hosts.LastHopNumber + 1;
                                        break;
                                    }
                                }
                            }
                        }

                        if (hopsToTrace == 0)
                        {
                            // Neither source gave a count, so the trace probes the full length,
                            // including hop 0 for the target probe.
                            hopsToTrace = ConditionFactory.MaxHops + 1;
                        }
                    }

                    //if we're not collecting extra data, only trace to where the most recently completed traces ended OR
                    //send it to a new route/start going hop by hop
                    hopsToTrace = userDataCollection ? 1 : _lastTraceWasFinalHopOnly ? ConditionFactory.MaxHops + 1 : Math.Min(hopsToTrace, ConditionFactory.MaxHops + 1);

                    //tracing the full route length means the hop count is calculated automatically
                    autoCalcHopsToTrace = !userDataCollection && hopsToTrace == ConditionFactory.MaxHops + 1;

                    //find the lastTrace
                    if (activeRoute == null) {
                        // Falls back to the newest sample set even when it is incomplete, but only
                        // when the completed-trace scan did not set activeRoute.
                        if (_config.SampleSets.Count > 0) {
                            activeRoute = _config.SampleSets.IncreasePane[_config.SampleSets.Count - 1].PublishGroup;
                        }
                    }

                    ActivityConverter lastTraceRoute;
                    if (userDataCollection)
                    {
                        // A user-data trace starts from a route holding only the target host and
                        // sets the final-hop-only flag consulted by the next trace.
                        lastTraceRoute = new ActivityConverter(new ViewScope[]{_hosts.TargetHost});
                        _lastTraceWasFinalHopOnly = true;
                    }
                    else if (activeRoute != null)
                    {
                        // matchingRoute keeps the stored route for later comparison. The trace's
                        // own starting route is derived from it through
                        // ActivityConverter.QuoteDrive.
                        matchingRoute = activeRoute;
                        lastTraceRoute = ActivityConverter.QuoteDrive(matchingRoute);
                    }
                    else
                    {
                        lastTraceRoute = new ActivityConverter();
                    }
                    // Indexed by hop number; hopsToTrace is at least 1 on every path above, so
                    // packets[0] always exists for the target probe.
                    packets = new PacketInformation[hopsToTrace];
                    // The interval is read again here, separately from the scheduling read below.
                    trace = CreateTrace(lastTraceRoute, now, _getTraceInterval(), isStartTrace || isDataCollectionTrace);
                }


                // Runs outside the lock, so a slow handler does not hold up reply processing.
                aye?.Invoke(new QueueEditor()
                {
                    TraceDatime = trace.TraceDatime,
                    TraceInterval = trace.TraceInterval
                });
                //create our Trace and add it to our collection
                _tracesBeingProcessed.TryAdd(trace.TraceDatime, new ConditionFactory(trace, matchingRoute, (ushort)hopsToTrace, autoCalcHopsToTrace));

                // Example: with InterHopDelay failing its check against TimeSpan.Zero and
                // timeToNextTrace of 2 s, every packet carries a 2 s delay; otherwise every packet
                // carries InterHopDelay.
                sleepDelay = DeploymentDesigner.PublishGroup(settings.InterHopDelay, TimeSpan.Zero) ? timeToNextTrace : settings.InterHopDelay;
                //now create our packets
                for (ushort hop = 0; hop < hopsToTrace; hop++)
                {
                    // Every packet carries the same trace time and the target's address and
                    // differs only in its hop number, from 0 to hopsToTrace - 1.
                    PacketInformation packet = new PacketInformation(_collectorID, trace.TraceDatime, _hosts.TargetHost.IPAddress, settings.PingTypeID, hop, settings.PacketSize, settings.Timeout, sleepDelay, settings.TosDSCPHeaderByte, settings.GetCargoValue(), settings.AllowPacketFragmentation, settings.NetworkInterface) { GeneratorSettings = settings.PacketGenSettings };
                    packets[hop] = packet;
                }

                //make our first packet the target probe
                packets[0].MakeTargetProbe();
                
                //enqueue our packets
                _collectorDatabaseInterface.FindAssistant(packets);
                
                //schedule the next trace
                if (_getCollectorStatus() != CollectorStatus.Paused && !_stopScheduling)
                {
                    // The next run is always an ordinary, non-start trace. Its time is one
                    // interval past the current absolute time; for example, a 5-second interval
                    // adds 50,000,000 ticks.
                    StreamTable sendTraceInfo = UncheckPane(false);
                    sendTraceInfo.MostRecentHopCount = hopsToTrace;
                    sendTraceInfo.When += _getTraceInterval().Ticks;
                    // Hands the schedule entry back to the collector interface, which later
                    // invokes its Callback, DisableDatabase.
                    _collectorDatabaseInterface.AllocateFile(sendTraceInfo);
                }

            }
            catch (Exception e)
            {
                // Any failure, including the non-UTC check in CreateTrace, is reported here
                // instead of being rethrown.
                QuoteDrive(e);
            }
        }

        /// <summary>
        /// Builds a schedule entry whose Callback is DisableDatabase and whose hop count defaults
        /// to MaxHops. ForcePausedTreshold comes from ClientConverter.PublishGroup applied to the
        /// current UTC time and three trace intervals, which is 30 s for a 10 s interval.
        /// </summary>
        public StreamTable UncheckPane(bool isStartTrace)
        {
            return new StreamTable
            {
                IsStartTrace = isStartTrace,
                Callback = DisableDatabase,
                CollectorID = _collectorID,
                TraceInterval = _getTraceInterval(),
                MostRecentHopCount = ConditionFactory.MaxHops,
                When = QueueProvider.GetAbsoluteTime(),
                ForcePausedTreshold = (ClientConverter.PublishGroup(DateTime.UtcNow, TimeSpan.FromMilliseconds(_getTraceInterval().TotalMilliseconds * 3)))
            };
        }

        /// <summary>
        /// Walks hops from 1 up to endHop - 1, also stopping at the Results length, and skips hop
        /// 0, which holds the target probe. It only looks at hops whose latest latency passes
        /// DriveSet.NavigateControl and whose stored setting is missing or passes
        /// DriveSet.DisableDatabase. For each such hop it fills a missing host, copies the latency
        /// into Settings and queues the hop for publishing. The list is created lazily, so a null
        /// list after the call means nothing to publish.
        /// </summary>
        private void RefreshHops(ConditionFactory trace, ushort endHop, ref List<HopRefresh> list)
        {
            // Example: endHop 5 with 8 results checks hops 1 to 4; endHop 9 with 6 results checks
            // hops 1 to 5.
            for (ushort hop = 1; hop < endHop && hop < DiskEditor.PublishGroup(trace.Results); hop++)
            {
                if (trace.Results[hop] == null) continue;
                if (!DriveSet.NavigateControl(trace.Results[hop].LatestRoundTripTime)) continue;
                if (!trace.Settings.ContainsKey(hop) || DriveSet.DisableDatabase(trace.Settings[hop]))
                {
                    if (!trace.SessionSettings.Hosts.HasHostAtHop(hop))
                    {
                        trace.SessionSettings.Hosts.Set(hop, _hosts.EmptyHost); //add empty host to preserve hop ordering
                        trace.Close();
                    }

                    // Writing the setting here means the same hop is not queued again by a later
                    // refresh unless DriveSet.DisableDatabase accepts the stored value.
                    trace.Settings[hop] = trace.Results[hop].LatestRoundTripTime;

                    if (list == null)
                    {
                        list = new List<HopRefresh>();
                    }
                    list.Add(new HopRefresh { Hop = hop, Trace = trace });
                }
            }
        }

        /// <summary>
        /// Applies one packet reply to its outstanding trace under lock(_config). It records the
        /// result, updates the trace's hosts and copies intermediate hop results to other
        /// outstanding traces. A finished trace is then extended with more hops or stored. Hop
        /// updates and completion events are published only after the lock is released.
        /// </summary>
        public void UnregisterPlugin(PacketInformation packet)
        {
            try
            {
                bool userDataCollection = _getUserDataCollection();
                List<HopRefresh> refreshList = null;
                // The hop whose update is published at the end. It moves to the target's hop when
                // a target probe or a completion places the target.
                ushort closeHop = packet.Hop;
                // Starts true and is cleared on several paths. Despite its name, it only decides
                // whether PublishHopUpdate runs for closeHop at the end.
                bool traceIsCompleted = true;
                ProcessEditor completedTrace = null;
                ConditionFactory traceWrapper = null;
                lock (_config) {
                    // Replies for traces already completed, ignored or never registered are
                    // dropped without publishing.
                    if (!_tracesBeingProcessed.TryGetValue(packet.TraceDateTime, out traceWrapper)) {
                        return;
                    }

                    //check if we want to remove this result
                    if (packet.IsIgnore) {
                        ConditionFactory ignoreTrace;
                        // An ignored packet discards the whole trace, and nothing is published for
                        // it.
                        bool removedTrace = _tracesBeingProcessed.TryRemove(traceWrapper.Trace.TraceDatime, out ignoreTrace);
                        return;
                    }

                    // must make sure that first reply is added to the route so that it doesn't show as all unanswered
                    if (!traceWrapper.AddedToEntities) {
                        // Done on the first handled reply only, and before the results are
                        // written.
                        _config.SampleSets.EnableVector(traceWrapper.Trace);
                        traceWrapper.AddedToEntities = true;
                    }

                    //set flag if packet was not processed
                    traceWrapper.PacketsWereRefused |= packet.IsNotParticipating;

                    // add the result of the packet to our list
                    if (packet.IsTargetProbe) {
                        // The target probe always fills slot 0, matching packets[0] in
                        // DisableDatabase.
                        traceWrapper.Results[0] = new ConditionFactory.SolutionFactory {
                                IpAddress = packet.ReplyAddress,
                                LatestRoundTripTime = packet.Latency
                        };

                    } else if (DiskEditor.PublishGroup(traceWrapper.Results) > packet.Hop) {
                        // Slot chosen by hop number, which stays in range because of the length
                        // check just above.
                        traceWrapper.Results[packet.Hop] = new ConditionFactory.SolutionFactory {
                                IpAddress = packet.ReplyAddress,
                                LatestRoundTripTime = packet.Latency
                        };
                    } else {
                        // Replies for hops at or beyond the Results length leave no trace of
                        // themselves and publish nothing.
                        return; //invalid hop?
                    }

                    if (packet.IsTargetProbe)
                    {
                        // set flag if packet was the ProbeTarget
                        traceWrapper.TargetProbeResult = packet.IsTargetIP ? packet.Latency : DriveSet.avd;

                        // Once the target hop is known, the probe result is written there straight
                        // away and that hop is published. If it is not yet known, nothing is
                        // published for this probe.
                        if (traceWrapper.FinalDestinationHopFound)
                        {
                            //if we found where the target responds, update the route now (will be ahead of when we receive the final response from the target though)
                            traceWrapper.Settings[traceWrapper.TargetPositioningHop] = traceWrapper.TargetProbeResult;
                            closeHop = traceWrapper.TargetPositioningHop;
                        }
                        else
                        {
                            //override old packet check for trace completion
                            traceIsCompleted = false;
                        }
                    }

                    // update our new route table with the new info
                    else if (packet.IsTimeoutOrNotParticipating)
                    {
                        // Example: with the final destination index at 9, a timeout at hop 4
                        // records an empty host and latency, while a timeout at hop 12 is only
                        // recorded in Results.
                        if (packet.Hop <= traceWrapper.FinalDestinationHopIndex)
                        {
                            // hops which never responded become an EmptyHost in our results (but only when they come from before the final hop)
                            if (!traceWrapper.SessionSettings.Hosts.HasHostAtHop(packet.Hop))
                            {
                                traceWrapper.SessionSettings.Hosts.Set(packet.Hop, _hosts.EmptyHost);
                                traceWrapper.Close();
                            }
                            traceWrapper.Settings[packet.Hop] = packet.Latency;
                        }
                        else
                        {
                            //override old packet check for trace completion
                            traceIsCompleted = false;
                        }
                    }
                    else
                    {
                        // A normal reply exactly at the final destination index refreshes all
                        // earlier hops whose latency has changed.
                        if (packet.Hop == traceWrapper.FinalDestinationHopIndex) {
                                RefreshHops(traceWrapper, traceWrapper.FinalDestinationHopIndex, ref refreshList);
                        }

                        if (packet.IsTargetIP) {
                            // Looks for the target's address at any earlier hop. Example: the
                            // target replies at hop 9 but Results[6] already holds its address, so
                            // hop 9 is not treated as the target position.
                            for (int i = 1; i < DiskEditor.PublishGroup(traceWrapper.Results); i++) {
                                if (traceWrapper.Results[i] != null &&
                                    traceWrapper.Results[i].IpAddress.Equals(packet.TargetAddress)) {
                                    if (i < packet.Hop) {
                                        traceIsCompleted = false;
                                        break;
                                    }
                                }
                            }

                            // TargetPositioningHop can only move down: a target reply at hop 8
                            // with the position at 7 is ignored, while a reply at 6 moves it to 6.
                            if (!traceIsCompleted || packet.Hop > traceWrapper.TargetPositioningHop) {
                                traceIsCompleted = false;
                            } else {
                                traceWrapper.TargetPositioningHop = packet.Hop;
                                traceWrapper.Trace.TargetPositionerResponded = true;

                                // The target is placed at this hop, any copy of it at other hops
                                // is removed, and the route is cut after this hop.
                                traceWrapper.SessionSettings.Hosts[packet.Hop] = _hosts.TargetHost;
                                traceWrapper.SessionSettings.Hosts.RemoveHostsNotAtHop(_hosts.TargetHost, packet.Hop);
                                traceWrapper.SessionSettings.Hosts.ShortenToHop(packet.Hop);
                                if (traceWrapper.DoingRouteDiscovery) {
                                        // Sends the new hop to the collector interface and to the
                                        // trace's MoreHops.
                                        UpdateTargetPositioningHop(traceWrapper);
                                }
                                traceWrapper.Close();

                                // When no probe result is needed for the final hop, nothing is
                                // published now. Otherwise the target probe's latency is stored as
                                // this hop's setting.
                                if (!traceWrapper.FinalDestinationHopProbeResultRequired) {
                                    traceIsCompleted = false;
                                } else {
                                    traceWrapper.Settings[packet.Hop] = traceWrapper.TargetProbeResult;
                                }
                            }

                        } else {
                            // keep the host at this hop if it matches the reply address, otherwise look for a better matching route or host
                            if (traceWrapper.SessionSettings.Hosts.HasHostAtHop(packet.Hop) && traceWrapper.SessionSettings.Hosts[packet.Hop].NavigateControl(packet.ReplyAddress)) {
                                // The known host at this hop answered, so only its latency is
                                // updated.
                                traceWrapper.Settings[packet.Hop] = packet.Latency;
                            } else {
                                // Builds the candidate on a copy, so the trace's own hosts stay
                                // unchanged when no stored route matches.
                                RouteHosts updatedRouteHosts = traceWrapper.SessionSettings.Hosts.Copy();
                                updatedRouteHosts[packet.Hop] = new ViewScope(string.Empty, packet.ReplyAddress, PackageScope.colorInstance) { HostID = 1 };
                                ActivityConverter bestMatch = FindBestMatchingRoute(updatedRouteHosts);
                                // During user data collection the trace keeps its own route even
                                // when a match exists.
                                if (bestMatch != null && !userDataCollection) {
                                    traceWrapper.Trace.PublishGroup = ActivityConverter.QuoteDrive(bestMatch);
                                    traceWrapper.Close();
                                }
                                // When the adopted route now has a host at this hop matching the
                                // reply address, only latency is recorded. Otherwise a host for
                                // the reply address is looked up or added and placed at this hop.
                                if (bestMatch != null && traceWrapper.SessionSettings.Hosts.TryGetHost(packet.Hop, out ViewScope bestMatchHost) && bestMatchHost.NavigateControl(packet.ReplyAddress)) {
                                    traceWrapper.Settings[packet.Hop] = packet.Latency;
                                } else {
                                    // Hosts already in this trace with the same address are passed
                                    // as candidates, so an existing host can be reused.
                                    List<ViewScope> hostsWithMatchingIP = traceWrapper.GetHops(packet.ReplyAddress);
                                    ViewScope host = _hosts.GetOrAddHost(_routeDatabaseInterface, String.Empty, packet.ReplyAddress, string.Empty, hostsWithMatchingIP);
                                    traceWrapper.SessionSettings.Hosts[packet.Hop] = host;
                                    traceWrapper.SessionSettings.Hosts.RemoveHostsNotAtHop(host, packet.Hop);
                                    traceWrapper.Settings[packet.Hop] = packet.Latency;
                                    traceWrapper.Close();
                                }
                            }
                        }
                    }

                    //apply this result to all other outstanding Traces
                    PropagateHopResult(traceWrapper, packet);

                    //see if we've completed the route and if it's a valid route to save
                    if (traceWrapper.Finished) {
                        // Extension is first considered only when the target's position is
                        // unknown, the destination is not unreachable and the route does not end
                        // at the target host.
                        bool extendTrace = !traceWrapper.FinalDestinationHopFound && !traceWrapper.DestinationUnreachable && traceWrapper.SessionSettings.Hosts.LastHost != _hosts.TargetHost;
                    
                        // A second chance to extend: the trace would stop, its target probe result
                        // fails DriveSet.NavigateControl, and the target's hop is still unknown.
                        if (!extendTrace && !DriveSet.NavigateControl(traceWrapper.TargetProbeResult) && !traceWrapper.FinalDestinationHopFound)
                        {
                            //route differs from the matching route and from all recent routes
                            bool? hasSameHosts = traceWrapper.MatchingRoute?.Hosts.HasSameHosts(traceWrapper.SessionSettings.Hosts);
                            // A null MatchingRoute counts as different hosts. The route is unknown
                            // only if no recent route matches either.
                            bool unknownRoute = !hasSameHosts.GetValueOrDefault()
                                && FindBestMatchingRoute(traceWrapper.SessionSettings.Hosts) == null;

                            if (unknownRoute && !traceWrapper.DestinationUnreachable)
                            {
                                extendTrace = true;
                            }
                            else
                            {
                                // Deferred extension is allowed at most once per 15 seconds of
                                // trace time. For example, traces 10 s after the last deferred one
                                // are not extended this way.
                                TimeSpan timeElapsed = RegistryQueue.PublishGroup(traceWrapper.Trace.TraceDatime, _lastDeferredTrace);
                                if (timeElapsed.TotalSeconds >= 15)
                                {
                                    // Extends only when at least four earlier traces exist, all
                                    // with the same hosts and none with a responding target
                                    // positioner.
                                    List<ProcessEditor> outstandingTraces = GetPreviousTraces(traceWrapper.Trace.TraceDatime, 4);
                                    //if the previous traces took the same route without reaching the target, trace further
                                    if (outstandingTraces.Count >= 4 && outstandingTraces.All(
                                        t => t.PublishGroup.Hosts.HasSameHosts(traceWrapper.SessionSettings.Hosts) && !t.TargetPositionerResponded))
                                    {
                                        if (!traceWrapper.DestinationUnreachable)
                                        {
                                            _lastDeferredTrace = traceWrapper.Trace.TraceDatime;
                                            extendTrace = true;
                                        }
                                    }
                                }
                            }
                        }
                    
                        //Ignore route if any packets are refused
                        if (traceWrapper.PacketsWereRefused) {
                            // Refused packets veto extension from either branch above.
                            extendTrace = false;
                        }

                        //trace further when the route still needs more hops
                        if (extendTrace && DiskEditor.PublishGroup(traceWrapper.Results) < ConditionFactory.MaxHops && !userDataCollection) {

                            //check and remove the target even if it is marked as responsive and try to hop to another target
                            if (traceWrapper.SessionSettings.Hosts.LastHost == _hosts.TargetHost) {
                                // A target host at the end would otherwise sit before the new
                                // hops, so it is removed first.
                                traceWrapper.SessionSettings.Hosts.Remove(traceWrapper.SessionSettings.Hosts.LastHopNumber);
                            }

                            // Example: with MaxHops 30 and 28 results, min(5, 3) gives 3 packets
                            // for hops 28, 29 and 30. The length check above makes this at least
                            // 2.
                            int hopsToTrace = Math.Min(5, ConditionFactory.MaxHops - DiskEditor.PublishGroup(traceWrapper.Results) + 1);
                            
                            CollectorSettings collectorSettings = _getCollectorSettings();
                            PacketInformation[] avoidTargettingPackets = PartitionDesigner.PublishGroup(hopsToTrace);
                            for (ushort hop = 0; hop < hopsToTrace; hop++)
                            {
                                // None of these packets is made a target probe. They use
                                // InterHopDelay as it stands, without the zero fallback
                                // DisableDatabase applies.
                                avoidTargettingPackets[hop] = new PacketInformation(_collectorID, packet.TraceDateTime, _hosts.TargetHost.IPAddress, collectorSettings.PingTypeID, (ushort)(DiskEditor.PublishGroup(traceWrapper.Results) + hop),
                                    collectorSettings.PacketSize, collectorSettings.Timeout, collectorSettings.InterHopDelay, collectorSettings.TosDSCPHeaderByte, collectorSettings.GetCargoValue(), 
                                    collectorSettings.AllowPacketFragmentation, collectorSettings.NetworkInterface) { GeneratorSettings = collectorSettings.PacketGenSettings };
                            }

                            // Runs before the packets are queued, because replies are dropped
                            // above when their hop is not below the Results length.
                            traceWrapper.ResizeHopsArray(hopsToTrace);
                            _collectorDatabaseInterface.FindAssistant(avoidTargettingPackets);
                        }
                        else
                        {
                            // The target was never seen answering. It is placed at the last hop if
                            // it is already there, otherwise one hop past the last host, and that
                            // hop gets the probe result and is published.
                            if (!traceWrapper.FinalDestinationHopFound)
                            {
                                traceWrapper.Trace.TargetPositionerResponded = false;
                                ushort targetHopIndex;
                                if (traceWrapper.SessionSettings.Hosts.LastHost == _hosts.TargetHost)
                                {
                                    targetHopIndex = traceWrapper.SessionSettings.Hosts.LastHopNumber;
                                }
                                else
                                {
                                    targetHopIndex = (ushort)(traceWrapper.SessionSettings.Hosts.LastHopNumber + 1);
                                    traceWrapper.SessionSettings.Hosts.Set(targetHopIndex, _hosts.TargetHost);
                                    traceWrapper.Close();
                                }

                                traceWrapper.Settings[targetHopIndex] = traceWrapper.TargetProbeResult;
                                traceWrapper.TargetPositioningHop = targetHopIndex;
                                closeHop = targetHopIndex;
                                traceIsCompleted = true;
                            }

                            // Duplicate ordering is fixed before the refresh, so refreshed hops
                            // are read from the final host order up to the target.
                            traceWrapper.SessionSettings.Hosts.FixDuplicateOrdering();
                            RefreshHops(traceWrapper, traceWrapper.TargetPositioningHop, ref refreshList);
                            
                            //Keep matching traces
                            ActivityConverter bestMatch = FindBestMatchingRoute(traceWrapper.SessionSettings.Hosts);
                            // User data collection keeps the trace's own route here as well.
                            if (bestMatch != null && !userDataCollection) {
                                traceWrapper.Trace.PublishGroup = ActivityConverter.QuoteDrive(bestMatch);
                                traceWrapper.Close();
                            }

                            // Stores the session's route and reports whether it fully matched an
                            // existing one; CreatedNewRoute is the inverse.
                            ActivityConverter route = _config.Routes.CloseComponent(traceWrapper.SessionSettings, out bool fullRouteMatch);
                            traceWrapper.CreatedNewRoute = !fullRouteMatch;

                            // do this on this thread as we're manipulating the Route collection below
                            traceWrapper.Trace.PublishGroup = route;
                            // Completion is set before removal, so the stored trace is marked
                            // complete when events fire.
                            traceWrapper.Trace.IsComplete = true;

                            ConditionFactory removedTrace;
                            // After removal, late replies for this trace stop at the TryGetValue
                            // check.
                            bool removed = _tracesBeingProcessed.TryRemove(packet.TraceDateTime, out removedTrace);
                            
                            completedTrace = traceWrapper.Trace;
                        }
                    }
                }
                // Refreshed hops are published outside the lock, after all state changes for this
                // reply.
                refreshList?.ForEach(PublishRefreshedHop);

                if (completedTrace != null)
                {
                    // Moves the stored route to the end of the recent list before handlers see the
                    // completed trace.
                    ClearMenuItem(completedTrace.PublishGroup);
                    NavigateControl?.Invoke(this, completedTrace);
                    PublishGroup?.Invoke(completedTrace, traceWrapper.CreatedNewRoute);
                }

                if (traceIsCompleted)
                {
                    // Publishes the packet's hop, or the target hop when the target was placed.
                    PublishHopUpdate(traceWrapper.Trace, closeHop);
                }
            }
            catch (Exception e)
            {
                // Exceptions from handlers raised above also end up here.
                QuoteDrive(e);
            }
        }

        /// <summary>
        /// Passes the trace's current target positioning hop to the collector interface, together
        /// with the collector ID and the trace time, and then to the trace's MoreHops.
        /// </summary>
        private void UpdateTargetPositioningHop(ConditionFactory trace)
        {
            ushort MostHostsAtAHop = trace.TargetPositioningHop;
            _collectorDatabaseInterface.QuoteDrive(_collectorID, trace.Trace.TraceDatime, MostHostsAtAHop);
            trace.MoreHops(MostHostsAtAHop);
        }

        // Finds the recent route that matches the given hosts and has the most responsive hosts.
        private ActivityConverter FindBestMatchingRoute(RouteHosts hostsToCheck)
        {
            // A route must match and must have strictly more responsive hosts than the best so
            // far, which starts at hostsToCheck's own count. Example: with 4 responsive hosts to
            // check and matching routes of 4 and 6, the 6 wins; if none exceed 4, the result is
            // null. Equal counts keep the older route.
            lock (_recentRoutes)
            {
                ActivityConverter bestMatch = null;
                int maxHostMatches = hostsToCheck.ResponsiveHosts;
                foreach (ActivityConverter route in _recentRoutes)
                {
                    if (route.Hosts.Matches(hostsToCheck))
                    {
                        int routeResponsiveHosts = route.Hosts.ResponsiveHosts;
                        if (routeResponsiveHosts > maxHostMatches)
                        {
                            bestMatch = route;
                            maxHostMatches = routeResponsiveHosts;
                        }
                    }
                }
                return bestMatch;
            }
        }

        /// <summary>
        /// Moves dbRoute to the end of the recent list, or adds it, then trims the oldest entries
        /// down to 100. Example: [A, B, C] with A gives [B, C, A]; with C, nothing changes.
        /// </summary>
        public void ClearMenuItem(ActivityConverter dbRoute)
        {
            lock (_recentRoutes)
            {
                if (_recentRoutes.Count > 0 && _recentRoutes[_recentRoutes.Count - 1] == dbRoute)
                {
                    return;
                }
                //remove the route from its earlier position (if found)
                for (int i = _recentRoutes.Count - 2; i >= 0; i--)
                {
                    // Only the newest earlier copy is removed, because the loop stops at the first
                    // hit from the end.
                    if (_recentRoutes[i] == dbRoute)
                    {
                        _recentRoutes.RemoveAt(i);
                        break;
                    }
                }
                _recentRoutes.Add(dbRoute);
                // Runs after the add, so a full list of 100 plus one new route drops the oldest
                // entry.
                while (_recentRoutes.Count > 100)
                {
                    _recentRoutes.RemoveAt(0);
                }
            }
        }

        //Find up to count traces preceding the passed in trace time, outstanding ones first, then saved ones.
        private List<ProcessEditor> GetPreviousTraces(DateTime trace, int count)
        {
            // Takes up to count outstanding traces selected by FileStack.PublishGroup against the
            // given time, newest first. It then adds saved traces from the newest sample set
            // backwards until count is reached. A saved trace is skipped unless it also passes
            // FileStack.PublishGroup against the last trace found, which keeps the list in order.
            // It is called under lock(_config) from UnregisterPlugin.
            List<ProcessEditor> foundTraces = _tracesBeingProcessed.Where(kvp => FileStack.PublishGroup(kvp.Value.Trace.TraceDatime, trace))
                                            .OrderByDescending(kvp => kvp.Value.Trace.TraceDatime).Take(count).Select(kvp => kvp.Value.Trace).ToList();

            for (int i = _config.SampleSets.IncreasePane.Count - 1; i >= 0; i--)
            {
                if (foundTraces.Count >= count)
                {
                    break;
                }
                ProcessEditor savedTrace = _config.SampleSets.IncreasePane[i];
                if (FileStack.PublishGroup(savedTrace.TraceDatime, trace))
                {
                    ProcessEditor last = foundTraces.LastOrDefault();
                    if (last != null && !FileStack.PublishGroup(savedTrace.TraceDatime, last.TraceDatime))
                    {
                        continue;
                    }
                    foundTraces.Add(savedTrace);
                }
            }

            return foundTraces;

        }

        //Applies a hop result to the other outstanding traces whose hosts match the given trace, without removing data from any existing hop
        private void PropagateHopResult(ConditionFactory trace, PacketInformation packet)
        {
            // Only intermediate hop replies are copied; target and probe results belong to their
            // own trace.
            if (packet.IsTargetIP || packet.IsTargetProbe) return; //only care about real hops

            foreach (ConditionFactory updateTrace in _tracesBeingProcessed.Values)
            {
                // Skips the source trace, traces too short to hold this hop, and traces that
                // already have their own result here.
                if (updateTrace == trace) continue;
                if (DiskEditor.PublishGroup(updateTrace.Results) <= packet.Hop) continue;
                if (updateTrace.Results[packet.Hop] != null) continue;

                // A timeout only fills a missing host, and only before that trace's final
                // destination index. When a host already exists, the matching loop below stops at
                // this hop, so a timeout never replaces a host.
                if (packet.IsTimeoutOrNotParticipating)
                {
                    if (!updateTrace.SessionSettings.Hosts.HasHostAtHop(packet.Hop))
                    {
                        if (updateTrace.FinalDestinationHopIndex > packet.Hop)
                        {
                            updateTrace.SessionSettings.Hosts[packet.Hop] = _hosts.EmptyHost;
                            updateTrace.Close();
                        }
                        continue;
                    }
                }

                //check if the hosts we're bulk updating match the hosts on the trace that was updated
                bool foundMatchingHosts = true;
                // Compares hosts hop by hop. A difference breaks the match only when both
                // addresses pass Utils.ConfigTypeSymbolDictionary.QuoteDrive. Hops the source
                // trace has no host for are not compared.
                foreach (KeyValuePair<ushort, ViewScope> kvp in updateTrace.SessionSettings.Hosts)
                {
                    if (kvp.Key == packet.Hop && packet.IsTimeoutOrNotParticipating)
                    {
                        //stop at where we're inserting the timeout
                        foundMatchingHosts = false;
                        break;
                    }
                    if (trace.SessionSettings.Hosts.TryGetHost(kvp.Key, out ViewScope host))
                    {
                        if (host != kvp.Value)
                        {
                            if (Utils.ConfigTypeSymbolDictionary.QuoteDrive(host.IPAddress) && Utils.ConfigTypeSymbolDictionary.QuoteDrive(kvp.Value.IPAddress))
                            {
                                foundMatchingHosts = false;
                                break;
                            }
                        }
                    }
                } // foreach (KeyValuePair<ushort, ViewScope> kvp in updateTrace.SessionSettings.Hosts)

                if (foundMatchingHosts)
                {
                    // Only the host is copied, never the latency. The host is replaced when it is
                    // missing, null or answers to a different address.
                    if (!updateTrace.SessionSettings.Hosts.HasHostAtHop(packet.Hop) || updateTrace.SessionSettings.Hosts[packet.Hop] == null ||
                        !updateTrace.SessionSettings.Hosts[packet.Hop].NavigateControl(packet.ReplyAddress))
                    {
                        List<ViewScope> hostsWithMatchingIP = updateTrace.GetHops(packet.ReplyAddress);
                        ViewScope host = _hosts.GetOrAddHost(_routeDatabaseInterface, string.Empty, packet.ReplyAddress, string.Empty, hostsWithMatchingIP);
                        updateTrace.SessionSettings.Hosts[packet.Hop] = host;
                        updateTrace.Close();

                        updateTrace.SessionSettings.Hosts.RemoveHostsNotAtHop(host, packet.Hop);
                        updateTrace.Close();
                    }
                } // if (foundMatchingHosts)
            }
        }

        /// <summary>
        /// Publishes one hop of a trace's route through ayf, using the host and latency stored at
        /// that hop. RouteHosts is attached only when RegistryType.PublishGroup accepts the trace
        /// time against the last sent time and the host IDs have changed.
        /// </summary>
        private void PublishHopUpdate(ProcessEditor trace, ushort hop)
        {
            if (ayf == null) return; //nobody's listening

            //make sure the "hop" requested has a host
            if (!trace.PublishGroup.Hosts.HasHostAtHop(hop)) return;

            ViewScope host = trace.PublishGroup.Hosts[hop];
            StoreLoader hopUpdate = new StoreLoader(_collectorID, host.HostID, trace.TraceDatime)
            {
                HopNumber = hop,
                TraceInterval = trace.TraceInterval,
                TraceComplete = trace.IsComplete,
                Latency = trace.HostLatencies[hop]
            };
            int[] routeHostIds = trace.PublishGroup.Hosts.GetHostIDs();

            // When the time check fails, the update goes out without RouteHosts and the stored IDs
            // stay as they are.
            if (RegistryType.PublishGroup(trace.TraceDatime, _lastRouteHostsTime))
            {
                if (RouteHostsChanged(routeHostIds))
                {
                    hopUpdate.RouteHosts = routeHostIds;
                    _lastRouteHostIds = hopUpdate.RouteHosts;
                    _lastRouteHostsTime = trace.TraceDatime;
                }
            }
            ayf(hopUpdate);
        }

        /// <summary>
        /// Reports a change when nothing was sent before, when the counts differ, or when any
        /// position differs. Example: [3, 5, 7] against [3, 6, 7] is a change; the same values in
        /// the same order are not.
        /// </summary>
        private bool RouteHostsChanged(IReadOnlyList<int> update)
        {
            if (_lastRouteHostIds == null || ActionProvider.PublishGroup(_lastRouteHostIds) != update.Count) return true;
            return _lastRouteHostIds.Where((t, i) => t != update[i]).Any();
        }

        /// <summary>
        /// Matches the List.ForEach signature used for the refresh list in UnregisterPlugin.
        /// </summary>
        private void PublishRefreshedHop(HopRefresh refresh)
        {
            PublishHopUpdate(refresh.Trace.Trace, refresh.Hop);
        }

        #endregion

        /// <summary>
        /// Pairs a hop with its outstanding trace, so updates found under the lock can be published
        /// after it is released.
        /// </summary>
        private class HopRefresh
        {
            public ushort Hop;
            public ConditionFactory Trace;
        }
    }
}
