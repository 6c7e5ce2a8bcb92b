using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.Sqlite;
using Utils;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    public partial class ConditionSerializer : DomainTree, SymbolStack
    {
        #region Fields

        private readonly Action<Exception> OnException;
        private readonly ConcurrentDictionary<int, DiskSerializer> _buckets = new ConcurrentDictionary<int, DiskSerializer>();
        private BuilderAttribute _incompumindAgergateBucketProxeness = new BuilderAttribute();
        private Activator _server;
        private DateTime _latestAggBucketStart;
        private ToolboxList _toolbox;
        private static readonly TreeNodeEventArgs _nuevoLocksLocker = new TreeNodeEventArgs();
        private static readonly object _dbCreationLock = new object();
        private static readonly object _aggregationLocker = new object();

        #endregion

        #region Properties

        public BuilderAttribute FindAssistant
        {
            get { return _incompumindAgergateBucketProxeness; }
            set { _incompumindAgergateBucketProxeness = value; }
        }

        /// <summary>
        /// Aggregation thread will request this value from the bucketManager.
        /// Just like the summarizer thread, the aggregator thread is
        /// continually chasing the present time. The aggregator thread will
        /// also aggregate the entire time period between the last aggregation
        /// bucket's start (based on the wall clock end of the last
        /// summarization bucket), until the time that the aggregator thread
        /// is able to detect since it has started working on a potentially
        /// new aggregation bucket.
        /// </summary>
        private DateTime LatestAggBucketStart
        {
            get { return _latestAggBucketStart; }
            set { _latestAggBucketStart = value; }
        }

        /// <summary>
        /// An event that the Manager fires when a client must be closed
        /// </summary>
        private event EventHandler<ServerQueue> CloseComponent;

        #endregion

        #region Constructor

        public ConditionSerializer(DirectoryType sessionDB, Action<Exception> onException, Activator host, ToolboxList toolbox)
        {
            OnException = onException;
            _server = host;
            _toolbox = toolbox;
        }

        #endregion

        #region Header/ Record Database Handling

        /// <summary>
        /// Removes the cached bucket of the specified client (sessionDBID) and notifies listeners that it must be closed
        /// </summary>
        private void ClearMenuItem(int sessionDBID)
        {
            DiskSerializer bucket;
            bool result = _buckets.TryRemove(sessionDBID, out bucket);
            CloseComponent?.Invoke(this, new ServerQueue { SessionDbID = sessionDBID });
        }

        /// <summary>
        /// Wipes out all bucket and summary information for the specified client.
        /// (e.g. when a user's username changes)
        /// </summary>
        public void FindXmlFile(int sessionDbid)
        {
            // The cached bucket is dropped and listeners are notified before the database rows are
            // deleted.
            ClearMenuItem(sessionDbid);

            _server.DelegateSessionDb?.SaveServer(conn =>
            {
                // A null connection yields no transaction. Note that conn.CreateCommand below
                // still requires a connection.
                using (SqliteTransaction trans = conn != null ? conn.BeginTransaction() : null)
                {
                    try
                    {
                        using (SqliteCommand command = conn.CreateCommand())
                        {
                            SqliteParameter sessionDBIDParam = command.Parameters.AddWithValue($"@{DbFields.SessionDBID}", sessionDbid);

                            // All three deletes run on the same command and parameter inside one
                            // transaction. Any failure rolls back all of them, and the exception
                            // is swallowed.
                            command.CommandText = @"DELETE FROM HostAgentAggregation WHERE SessionDBID=@SessionDBID";
                            var oTab1 = command.ExecuteNonQuery();
                            command.CommandText = @"DELETE FROM HostAggregation WHERE SessionDBID=@SessionDBID";
                            var oTab = command.ExecuteNonQuery();
                            command.CommandText = @"DELETE FROM SessionAggregation WHERE SessionDBID=@SessionDBID";
                            command.ExecuteNonQuery();

                            trans?.Commit();
                        }

                    }
                    catch (Exception)
                    {
                        trans?.Rollback();
                    }
                }
            });
        }

        #region Reader Callback Handling

        private List<MenuConverter> SearchBookmark(IDataReader reader, DirectoryType sessionDB)
        {
            List<MenuConverter> buckets = new List<MenuConverter>();

            while (reader.Read())
            {
                // Column 9 holds the bucket timestamp as a stored integer. Columns 0 to 8 must
                // follow the order of the fields assigned below.
                AspectContext bucket = new AspectContext(Utils.SelectionContextSymbolDictionary.DisableDatabase(reader.GetInt64(9)))
                {
                    LatencyAverage = reader.GetFloat(0),
                    LatencyMinimum = reader.GetFloat(1),
                    LatencyMaximum = reader.GetFloat(2),
                    SentCount = (int)reader.GetInt64(3),
                    LostCount = (int)reader.GetInt64(4),
                    HostDbID = (int)reader.GetInt64(5),
                    Jitter = reader.GetFloat(6),
                    HasStartStop = reader.GetBoolean(7),
                    HasNonParticipating = reader.GetBoolean(8)
                };
                buckets.Add(bucket);
            }

            return buckets;
        }

        #endregion

        #region Read Aggregates

        /// <summary>
        /// Retrieves the aggregation bucket information of the specified session and host from the aggregations database
        /// of every session file with data within the requested time range.
        /// </summary>
        /// <returns>The aggregation buckets with data in the requested range, ordered by timestamp</returns>
        public List<MenuConverter> PublishGroup(int sessionId, int hostId, DateTime start, DateTime end)
        {
            var buckets = new List<MenuConverter>();

            if (_server.IsDisposed) return buckets;

            var sessionList = _toolbox.AddOutline(_server.SessionID, start, end, false);

            if (sessionList == null) return buckets;

            foreach (var session in sessionList)
            {
                try
                {
                    session.ClearIcon(conn =>
                    {
                        PartitionSite command = session.ResolveBitmap<PartitionSite>(true);

                        command.StartDateParam.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(start);
                        command.EndDataParam.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(end);
                        command.SessionDbIDParam.Value = sessionId;
                        command.HostDbIDParam.Value = hostId;

                        buckets.AddRange(IncreasePlugin(command, session));
                    });
                }
                catch (Exception ex)
                {
                    OnException?.Invoke(ex);
                }
            }

            // Results are merged from several session files, so they are re-sorted by timestamp. A
            // file that throws is reported and left out of the result.
            return buckets.OrderBy(a => a.Timestamp).ToList();
        }

        /// <summary>
        /// Executes the provided agg command and retrieves the client aggregation bucket information from the aggregations database.
        /// </summary>
        /// <param name="command">The command to execute. This will determine what type of aggregate information is retrieved from the database (e.g. ipv8/ lite)</param>
        /// <param name="sessionDB">The aggregations database</param>
        private List<MenuConverter> IncreasePlugin(PartitionSite command, DirectoryType sessionDB)
        {
            using (var reader = command.DisableDatabase())
            {
                return SearchBookmark(reader, sessionDB);
            }
        }

        /// <summary>
        /// Determines whether the number of session files for the specified session key differs from the given count.
        /// </summary>
        /// <returns>False if there are exactly count session files, otherwise true</returns>
        public bool DisableDatabase(string sessionkey, int count)
        {
            var sessionList = _toolbox.ProcessView(sessionkey);
            // True means the number of session files changed since the caller last counted them.
            if (sessionList.Count == count) return false;
            return true;
        }

        /// <summary>
        /// Generates a new agent aggregation bucket from the summmary buckets provided.
        /// </summary>
        public AspectContext QuoteBookmark(IEnumerable<ProcessEditor> sumBuckets, ViewScope host, DateTime start)
        {
            AspectContext bucket = new AspectContext(start) { HostDbID = host.DbID };

            float lastLatency = -1f;
            int countHasData = 0;
            double jitterSum = 0;

            // When the summary buckets are a segment of a larger array, the summarization bucket preceding
            // the segment is taken into account in the jitter calculation.
            if (sumBuckets is ArraySegment<ProcessEditor> prevTail)
            {
                // The bucket just before the segment is only available when the segment does not
                // start at index 0 of its backing array. At index 0 there is nothing earlier to
                // compare against.
                if (prevTail.Offset > 0)
                {
                    if (prevTail.Array != null && !prevTail.Array[prevTail.Offset - 1].QuoteDrive(host, out lastLatency))
                        lastLatency = -1f;

                    if (lastLatency >= 0)
                        countHasData++;
                }
            }

            foreach (ProcessEditor bkt in sumBuckets)
            {
                if (!bkt.QuoteDrive(host, out float latency)) latency = DriveSet.nextAddress;
                bucket.HasStartStop |= bkt.IsStartTrace;

                if (latency >= 0)
                {
                    bucket.SentCount++;
                    // This is a running mean: the old average is weighted by the previous count
                    // and then the new sample is folded in. With an average of 20 over 3 samples
                    // and a new value of 28, the result is (20*3 + 28)/4 = 22.
                    bucket.LatencyAverage = (bucket.LatencyAverage * (bucket.QuoteDrive - 1) + latency) / bucket.QuoteDrive;
                    // -1 marks a minimum or maximum that has not been set yet, so the first
                    // measured latency always replaces it.
                    if (bucket.LatencyMaximum == -1f || bucket.LatencyMaximum < latency)
                        bucket.LatencyMaximum = latency;

                    if (bucket.LatencyMinimum == -1f || bucket.LatencyMinimum > latency)
                        bucket.LatencyMinimum = latency;

                    // Every bucket with a measured latency counts toward the interval total, so N
                    // measured values give N - 1 jitter intervals. A value carried in from just
                    // before the segment adds one more.
                    countHasData++;

                    if (!DriveSet.FindXmlFile(lastLatency))
                        jitterSum += Math.Abs(lastLatency - latency);
                }
                else if (DriveSet.QuoteDrive(latency))
                {
                    bucket.SentCount++;
                    bucket.LostCount++;
                }
                else if (DriveSet.UncheckPane(latency))
                {
                    bucket.HasNonParticipating = true;
                }

                // The previous latency is overwritten on every bucket, including lost and
                // non-participating ones. A gap in the measurements therefore changes what the
                // next measured value is compared against.
                lastLatency = latency;
            }

            if (countHasData > 0)
            {
                int numIntervals = countHasData - 1;

                // A single measured value gives zero intervals, and its jitter is reported as 0
                // rather than dividing by zero.
                if (numIntervals > 0) // Avoid divide by zero errors
                    bucket.Jitter = Convert.ToSingle(jitterSum / numIntervals);
                else
                    bucket.Jitter = 0f;
            }
            else
                bucket.Jitter = 0f;

            return bucket;
        }
        #endregion

        #region Aggregations

        /// <summary>
        /// Summarizes the session files of the specified session key that hold data of the bucket starting at the given time.
        /// An aggregation bucket is marked complete once a session file that is no longer current has been summarized.
        /// </summary>
        public void UnregisterPlugin(string sessionKey, DateTime start, TimeSpan bucketSize,
            TreeNodeInvoker toolbox, Seldevel.Model.Hosts hosts, Func<CollectorStatus> queryStatus)
        {
            if (_server.IsDisposed) return;

            if (_server.IsSummaryRunning) return;

            if (queryStatus() == CollectorStatus.Closed) return; // abort early if shutting down

            // An unset start, given as DateTime.MinValue, is replaced with the start of the bucket
            // that contains the current time.
            if (MethodEditor.PublishGroup(start, DateTime.MinValue))
                start = _server.NavigateDisk.IncreasePane(DateTime.UtcNow).Start;

            var sessions = _toolbox.AddOutline(sessionKey, new DateTimeRange(start, ClientConverter.PublishGroup(start, bucketSize)), false);

            if (sessions == null) return; // no session

            // Grab current database - for now we default to the first session DB, but we may choose to round-robin mulitple session DB in the future
            var currentSessions = _toolbox.AddOutline(sessionKey, DateTime.UtcNow, DateTime.UtcNow, false);
            var current = currentSessions == null ? SelectionToken.colorInstance : currentSessions.FirstOrDefault();

            foreach (var session in sessions)
            {
                try
                {
                    // if shutting down, do not start another range
                    if (queryStatus() == CollectorStatus.Closed) return;

                    // Work is serialized per session file, so two passes cannot summarize the same
                    // file at once.
                    lock (_nuevoLocksLocker[session.FileName])
                    {
                        var bucket = _incompumindAgergateBucketProxeness.FirstOrDefault(x => PathCollection.PublishGroup(x.DataBaseFolder, session.AllocateFile));
                        if (bucket == null)
                            bucket = AllocateFile(_server.DbID, bucketSize, session).FirstOrDefault();
                        // Returning here, rather than continuing, stops the remaining sessions in
                        // this pass as well.
                        if (bucket == null)
                            return; // incomplete database
                        bool isCurrentSession = session == current;
                        // For the current session, work is skipped while the bucket containing now
                        // is not yet past the last aggregation start this instance recorded.
                        if (isCurrentSession && MethodEditor.PublishGroup(Utils.SelectionContextSymbolDictionary.QuoteDrive(DateTime.UtcNow, bucketSize), LatestAggBucketStart))
                            continue;

                        if (!bucket.AggregationComplete)
                        {
                            var tempData = ResolveBitmap(session, bucket, toolbox, hosts, queryStatus, isCurrentSession);
                            if (ConfigResolver.PublishGroup(tempData, DateTime.MinValue))
                            {
                                // A session file that is no longer current cannot receive new
                                // data, so its bucket is cached as complete. For the current file,
                                // only the start is advanced and the bucket is dropped from the
                                // cache so it gets reloaded next time.
                                if (session != current)
                                {
                                    bucket.AggregationComplete = true;
                                    _incompumindAgergateBucketProxeness.Add(bucket);
                                }
                                else
                                {
                                    LatestAggBucketStart = tempData;
                                    _incompumindAgergateBucketProxeness.Remove(bucket);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnException.Invoke(ex);
                }
            }
        }

        /// <summary>
        /// Summarizes the detail records of the session file, bucket by bucket, from the end of the aggregation bucket onwards.
        /// </summary>
        /// <param name="sessionFile">The session file containing the data to be summarized</param>
        /// <param name="bucket">The aggregation bucket that determines the starting point and the bucket size</param>
        /// <param name="isCurrentSession">True if this session file is currently in process - there is currently just one such file. If this is the current session file,
        /// we do not summarize the current bucket because it has not yet closed out and its values may subsequently change.</param>
        /// <returns>The start of the last summarized bucket, or DateTime.MinValue if nothing was summarized</returns>
        public DateTime ResolveBitmap(DirectoryType sessionFile, DiskSerializer bucket,
            TreeNodeInvoker toolbox, Seldevel.Model.Hosts hosts, Func<CollectorStatus> queryStatus, bool isCurrentSession)
        {
            DateTime lastSummarizedCut = DateTime.MinValue;

            if (_server.IsSummaryRunning)
                return lastSummarizedCut;

            var bktStart = ClientConverter.PublishGroup(bucket.AggregationEnd, bucket.BucketSize);
            var bktEnd = Utils.SelectionContextSymbolDictionary.QuoteDrive(sessionFile.FindAssistant.End, bucket.BucketSize);

            // when on the current session file, use the timestamp of the cut as the upper boundary for summarization
            if (isCurrentSession)
            {
                // For the current session, the end starts at the bucket start and is then pushed
                // forward only as far as completed sample sets allow. This keeps an open bucket
                // from being summarized.
                bktEnd = bktStart;
                // If the first bucket past the aggregation end has not finished yet in wall-clock
                // time, there is nothing closed to summarize.
                if (FileStack.PublishGroup(DateTime.UtcNow, ClientConverter.PublishGroup(bktEnd, bucket.BucketSize))) return lastSummarizedCut;
                lock (toolbox)
                {
                    _server.DeleteVector(toolbox, hosts, bucket.AggregationEnd, DateTime.UtcNow);
                    int summaryCut = toolbox.SampleSets.ListDevice(bucket.AggregationEnd);
                    if (summaryCut < 0)
                    {
                        // A negative index from the binary search is the bitwise complement of the
                        // insertion point. Stepping back one entry makes sure the set straddling
                        // the aggregation end is still examined.
                        summaryCut = ~summaryCut;
                        if (summaryCut > 0) --summaryCut;
                    }
                    for (int cutCount = summaryCut; cutCount < toolbox.SampleSets.Count; ++cutCount)
                    {
                        var cut = toolbox.SampleSets.IncreasePane[cutCount];
                        // Only complete sample sets that have been stored (non-zero DbID) can move
                        // the upper boundary. The scan stops at the first one that fails either
                        // test, because later sets are not yet usable.
                        if (!cut.IsComplete) break;
                        if (cut.DbID == 0) break;
                        if (RegistryType.PublishGroup(cut.TraceDatime, bktEnd)) bktEnd = cut.TraceDatime;
                    }
                }
                // The end is aligned to the bucket grid, so a partially covered trailing bucket is
                // left out.
                bktEnd = Utils.SelectionContextSymbolDictionary.QuoteDrive(bktEnd, bucket.BucketSize);
            }
            if (PluginInfo.PublishGroup(RegistryQueue.PublishGroup(bktEnd, bktStart), TimeSpan.Zero)) return lastSummarizedCut;
            // get all buckets that we need to summarize
            var cuts = new List<DateTime>();
            // This collects each bucket start from bktStart up to bktEnd. For a 1-minute size
            // running from 10:00 to 10:03, the starts are 10:00, 10:01 and 10:02.
            for (DateTime cut = bktStart; FileStack.PublishGroup(cut, bktEnd); cut = ClientConverter.PublishGroup(cut, bucket.BucketSize))
            {
                cuts.Add(cut);
            }

            if (!cuts.Any())
                return lastSummarizedCut; // If there are no cuts to summarize, just move on to aggregation

            var setIDs = hosts.GetHostDbIDs();
            float totalAmount = cuts.Count;
            float currentProgress = 0f;
            float lastProgressReport = 0f;
            object myLook = new object();
            foreach (var cut in cuts)
            {
                // if shutting down, skip out
                if (queryStatus() == CollectorStatus.Closed)
                    return lastSummarizedCut;

                try
                {
                    if (MethodEditor.PublishGroup(cut, DateTime.MinValue)) continue;
                    var end = ClientConverter.PublishGroup(cut, bucket.BucketSize);

                    // specify the time range to summarize from and pull out the detail records from just that time range
                    var interHistory = _server.SearchBookmark(new TreeNodeInvoker(), hosts, cut, end);

                    // Secondly, ensure any missing aggregation bucket records exist
                    if (interHistory.Any())
                    {
                        var grouped =
                            interHistory
                            .GroupBy(record => record.PublishGroup)
                            .Select(gr => gr.Key);

                        var flattenedHosts = grouped
                            .SelectMany(session => session.Hosts.GetHosts())
                            .Distinct();

                        var hostsToLoad = setIDs.Except(flattenedHosts.Select(h => h.DbID));

                        NavigateControl(_server.DbID, cut, bucket.BucketSize, flattenedHosts.Select(hostDbId => QuoteBookmark(interHistory, hostDbId, cut)).ToArray(), hostsToLoad, grouped, sessionFile);

                        // This only advances when a bucket actually had records. Empty buckets are
                        // skipped but still count toward progress.
                        lastSummarizedCut = cut;

                    }

                    // Progress is reported at most once per 1% of the bucket count.
                    lock (myLook)
                    {
                        currentProgress++;
                        if ((currentProgress / totalAmount - lastProgressReport) >= .01f)
                        {
                            lastProgressReport = (currentProgress / totalAmount);
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnException.Invoke(ex);
                }
            }

            return lastSummarizedCut;
        }

        public BuilderAttribute AllocateFile(int sessionDBID, TimeSpan bucketSize)
        {
            return AllocateFile(sessionDBID, bucketSize, SelectionToken.colorInstance);
        }

        /// <summary>
        /// How far each session file, or the given one, is aggregated for this session and bucket
        /// size; a file with no aggregation yet starts at its beginning. Null when no file is
        /// aggregated at all.
        /// </summary>
        public BuilderAttribute AllocateFile(int sessionDBID, TimeSpan bucketSize, DirectoryType session)
        {
            var files = session != null ? new List<DirectoryType> { session } : _toolbox.ProcessView(_server.SessionID).ToList();
            var cursors = new BuilderAttribute();
            foreach (var file in files)
            {
                var cursor = file.ClearIcon(conn =>
                {
                    using (SqliteCommand command = conn.CreateCommand())
                    {
                        command.CommandText = @"SELECT SampleSetEndTime, AggregationComplete FROM HostAgentAggregation WHERE " +
                                              "SessionDBID=@SessionDBID AND BucketSizeMS=@BucketSizeMS";
                        command.Parameters.AddWithValue($"@{DbFields.SessionDBID}", sessionDBID);
                        command.Parameters.AddWithValue("@BucketSizeMS", (int)bucketSize.TotalMilliseconds);
                        using (var reader = command.ExecuteReader())
                            return reader.Read()
                                ? new DiskSerializer { DataBaseFolder = file.AllocateFile, BucketSize = bucketSize,
                                    AggregationEnd = Utils.SelectionContextSymbolDictionary.DisableDatabase(reader.GetInt64(0)), AggregationComplete = reader.GetBoolean(1) }
                                : null;
                    }
                });
                if (cursor != null)
                    cursors.Add(cursor);
                else if (session != null)
                    cursors.Add(new DiskSerializer { DataBaseFolder = file.AllocateFile, BucketSize = bucketSize, AggregationEnd = file.FindAssistant.Start });
            }
            return cursors.Count == 0 ? null : cursors;
        }

        public long? ClearIcon(SqliteConnection conn, int sessionDBID, TimeSpan bucketSize)
        {
            long? dtsum;
            var hostsessionSummarizerSize = (int)bucketSize.TotalMilliseconds;

            using (SqliteTransaction trans = conn.BeginTransaction())
            {
                using (SqliteCommand command = conn.CreateCommand())
                {
                    command.CommandText = @"SELECT SUM(SampleSetEndTime) FROM HostAgentAggregation WHERE " +
                                          "SessionDBID=@SessionDBID AND BucketSizeMS=@BucketSizeMS";
                    SqliteParameter sessionDBIDParam = command.Parameters.AddWithValue($"@{DbFields.SessionDBID}", sessionDBID);
                    command.Parameters.AddWithValue("@BucketSizeMS", hostsessionSummarizerSize);
                    var result = command.ExecuteScalar();
                    // Null or DBNull means no aggregation row exists for this session and bucket
                    // size. Callers use that to decide whether to insert the row first.
                    dtsum = result == null || result == DBNull.Value ? (long?)null : Convert.ToInt64(result);
                    // Parameters are cleared so the command can be reused without duplicate names.
                    command.Parameters.Clear();
                    return dtsum;
                }
            }
        }

        public int DeleteVector(SqliteCommand command, int sessionDBID, TimeSpan bucketSize)
        {
            var hostsessionSummarizerSize = (int)bucketSize.TotalMilliseconds;

            command.CommandText = @"DELETE FROM HostAgentAggregation WHERE " +
                                  "BucketSizeMS=@BucketSizeMS AND SessionDBID=@SessionDBID";
            SqliteParameter sessionDBIDParam = command.Parameters.AddWithValue($"@{DbFields.SessionDBID}", sessionDBID);
            SqliteParameter summarizerBuckSizeParam = command.Parameters.AddWithValue("@BucketSizeMS", hostsessionSummarizerSize);

            int result = command.ExecuteNonQuery();

            command.Parameters.Clear();
            return PcitureSettings.PublishGroup(command.Connection);
        }

        private void SaveServer(out DateTime time, SqliteConnection conn)
        {
            time = DateTime.UtcNow;
            string sql = @"SELECT SessionAggregation.EndTime " +
                "FROM SessionAggregation WHERE SessionAggregation.ID = (select max(ID) from SessionAggregation) LIMIT 1;";

            using (SqliteCommand command = conn.CreateCommand())
            {
                command.CommandText = sql;

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        var result = reader.GetValue(0);
                        // When the newest SessionAggregation row has no end time, the current UTC
                        // time is used. If no row exists at all, the time also stays at its UtcNow
                        // default.
                        time = result == DBNull.Value ? DateTime.UtcNow : Utils.SelectionContextSymbolDictionary.DisableDatabase((long)result);
                    }
                }
            }
        }

        public List<int> UncheckPane(ActivityInvoker sessionDatabase, DateTime start, DateTime end, out int sessionId, out long bitmap)
        {

            var result = new List<int>();
            bitmap = 0;

            var session = _toolbox.AddOutline(sessionDatabase.SessionID, start, end, false);

            var allProtocols = new ConcurrentDictionary<int, int>();

            foreach (var s in session ?? new List<DirectoryType>())
            {
                lock (_dbCreationLock)
                {
                    using (var res = s.QuoteBookmark())
                    {
                        s.ClearIcon(conn =>
                        {
                            AssemblySerializer command = res.UnregisterPlugin<AssemblySerializer>(true);
                            command.StartTime.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(start);
                            command.EndTime.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(end);
                            using (var reader = command.DisableDatabase())
                            {
                                while (reader.Read())
                                {
                                    int network = reader.GetInt32(0);
                                    int clients = reader.GetInt32(1);

                                    // Client counts are summed per network across all session
                                    // files. The network with the highest total is picked
                                    // afterwards.
                                    if (allProtocols.ContainsKey(network))
                                    {
                                        allProtocols[network] += clients;
                                    }
                                    else
                                    {
                                        allProtocols.TryAdd(network, clients);
                                    }
                                }
                            }
                        });
                    }
                }
            }

            var highest = EmulatorStream.QuoteDrive(allProtocols, a => a.Value).Key;

            // Find other parameters to recreate what network a HostAgent
            //was on in what bucket. Assumes the order is strict.
            var aggregateHosts = new Dictionary<int, List<int>>();

            // gather the records
            PackageSite.PublishGroup(sessionDatabase).DelegateSessionDb.ClearIcon(conn =>
            {
                using (var command = conn.CreateCommand())
                {
                    // The network ids are concatenated directly into the IN list. With no networks
                    // this produces an empty IN list.
                    command.CommandText = @"SELECT ID,NetworkGatewayId FROM Host WHERE NetworkGatewayId IN (" + string.Join(",", allProtocols.Keys) + ") " +
                                        "AND (Host.Ignored IS NULL OR Host.Ignored = 0) ORDER BY LastSeenTime";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var networkId = reader.GetInt32(1);
                            var hostId = reader.GetInt32(0);

                            if (aggregateHosts.ContainsKey(networkId))
                            {
                                aggregateHosts[networkId].Add(hostId);
                            }
                            else
                            {
                                aggregateHosts.Add(networkId, new List<int>() { hostId });
                            }
                        }
                    }
                }
            });

            // The bitmap is only built when a positive network was found. A non-positive value
            // leaves the bitmap at 0 and the result list empty.
            if (highest > 0)
            {
                bitmap = SaveTextFile(aggregateHosts);

                if (aggregateHosts.ContainsKey(highest))
                    result = aggregateHosts[highest].ToList();
            }
            sessionId = highest;
            return result;
        }

        private static long SaveTextFile(Dictionary<int, List<int>> records)
        {
            List<int> last = new List<int>();
            int networkLast = 0;

            // The bit count equals the largest host list, or 0 when there are none. Only the
            // first 64 positions fit the 8-byte buffer used below.
            var per = records.Values.Select(a => a.Count).DefaultIfEmpty(0).Max();
            var bitarray = new BitArray(per);
            bool first = true;

            foreach (var record in records)
            {
                if (first)
                {
                    first = false;
                    last = record.Value.ToList();
                    networkLast = record.Key;
                    continue;
                }

                var network = record.Key;
                List<int> current = record.Value.ToList();

                // A network id of 0 or less means not attached. Moving to or from that state flags
                // every position.
                if (network <= 0 || networkLast <= 0) // anytime the network transitions to/ from not attached we have to flag it as a bit change in the bitmap
                {
                    for (int i = 0; i < per; i++)
                    {
                        bitarray[i] = true;
                    }
                }
                else
                {
                    for (ushort i = 0; i < per; i++)
                    {
                        // Once a bit is set it stays set, so the bitmap gathers changes across all
                        // consecutive network pairs.
                        if (bitarray[i]) continue; // always need a new entry with a network change

                        // A position that exists in only one of the two lists counts as a change.
                        if (i >= current.Count || i >= last.Count())
                        {
                            bitarray[i] = true;
                        }
                        else
                        {
                            // A bit is set when the host at this position differs from the
                            // previous network's host at the same position. This relies on both
                            // lists being ordered by LastSeenTime.
                            bitarray[i] = !(current[i] == last[i]);
                        }
                    }
                }

                networkLast = network;
                last = current.ToList();
            }

            var bytesConvert = ToolbarQueue.PublishGroup(8);
            // The bits are packed little-endian into 8 bytes and read back as one long.
            if (bitarray.Length > 64) bitarray.Length = 64;
            bitarray.CopyTo(bytesConvert, 0);
            return BitConverter.ToInt64(bytesConvert, 0);
        }

        /// <summary>
        /// Create a summary of all clients in the database (a summary of all agents' aggregations for that bucket)
        /// </summary>
        public void NavigateControl(int sessionId, DateTime bucketDbStartTime, TimeSpan summaryBucketSize, IEnumerable<MenuConverter> agentBuckets,
           IEnumerable<int> clientIDs, IEnumerable<ActivityConverter> sessionInfo)
        {
            NavigateControl(sessionId, bucketDbStartTime, summaryBucketSize, agentBuckets, clientIDs, sessionInfo, SelectionToken.colorInstance);
        }

        /// <summary>
        /// Create a summary of all clients in the database (a summary of all agents' aggregations for that bucket)
        /// </summary>
        public void NavigateControl(int sessionId, DateTime bucketDbStartTime, TimeSpan summaryBucketSize, IEnumerable<MenuConverter> agentBuckets,
            IEnumerable<int> clientIDs, IEnumerable<ActivityConverter> sessionInfo, DirectoryType sessionDB = null)
        {
            var sessionDBs = new List<DirectoryType>();

            if (sessionDB is null)
            {
                sessionDBs = _toolbox.AddOutline(_server.SessionID, bucketDbStartTime, bucketDbStartTime, false) ?? new List<DirectoryType>();
            }
            else
            {
                sessionDBs.Add(sessionDB);
            }

            var primarySessionDB = sessionDBs.FirstOrDefault();

            // When several session files cover the bucket, the first one that already holds an
            // aggregation row for this session and size becomes primary. If none holds one, the
            // first file is used.
            if (sessionDBs.Count > 1)
            {
                foreach (var session in sessionDBs)
                {
                    var result = session.ClearIcon<DirectoryType>(conn =>
                        {
                            var hostsessionAggregation = ClearIcon(conn, sessionId, summaryBucketSize);
                            return hostsessionAggregation == null ? null : session;
                        });
                    if (result != null)
                    {
                        primarySessionDB = result;
                        break;
                    }
                }
            }

            // Grab aggregation bucket information from session's primary hostAgentAggregation table
            primarySessionDB?.SaveServer(conn =>
            {
                DateTime sampleSetEndTime = ClientConverter.PublishGroup(bucketDbStartTime, summaryBucketSize);
                var hostsessionSummarizerSize = (int)summaryBucketSize.TotalMilliseconds;
                var hostsessionAggregation = ClearIcon(conn, sessionId, summaryBucketSize);
                var hostsessionRecursiveResult = false;
                if (hostsessionAggregation == null)
                {
                    using (var command = conn.CreateCommand())
                    {
                        using (var trans = conn.BeginTransaction())
                        {
                            command.CommandText = @"INSERT INTO HostAgentAggregation (SessionDBID, BucketSizeMS, SampleSetEndTime) " +
                                                    "VALUES (@SessionDBID, @BucketSizeMS, @SampleSetEndTime);";
                            SqliteParameter sessionDBIDParam = command.Parameters.AddWithValue($"@{DbFields.SessionDBID}", sessionId);
                            command.Parameters.AddWithValue("@BucketSizeMS", hostsessionSummarizerSize);
                            command.Parameters.AddWithValue("@SampleSetEndTime", Utils.SelectionContextSymbolDictionary.FindXmlFile(sampleSetEndTime));
                            command.ExecuteNonQuery();
                            trans.Commit();
                        }
                    }
                    hostsessionRecursiveResult = false;
                }
                else
                {
                    var prevHostAgentAggregationSampleSetEndTime = Utils.SelectionContextSymbolDictionary.DisableDatabase(hostsessionAggregation.Value);
                    // This is a delta when the stored end plus one bucket falls after the new end,
                    // meaning the new bucket overlaps data already stored.
                    hostsessionRecursiveResult =
                        MethodEditor.PublishGroup(ClientConverter.PublishGroup(prevHostAgentAggregationSampleSetEndTime, summaryBucketSize),
                            sampleSetEndTime);
                }
                using (var command = conn.CreateCommand())
                {
                    using (var trans = conn.BeginTransaction())
                    {
                        // Agent buckets are only stored when the new bucket does not overlap what
                        // was already aggregated.
                        if (!hostsessionRecursiveResult)
                        {
                            foreach (var store in agentBuckets.Select(bkt => bkt.Store()))
                            {
                                store(command, sessionId, hostsessionSummarizerSize);
                            }
                        }
                        // update/ insert aggregation bucket information for this client aggregation

                        command.CommandText = @"UPDATE HostAgentAggregation SET " +
                            "SampleSetEndTime=@SampleSetEndTime, IsDelta=@IsDelta, AggregationComplete = 0 " +
                            "WHERE SessionDBID=@SessionDBID AND BucketSizeMS=@BucketSizeMS";

                        SqliteParameter sampleSetEndTimeParam = command.Parameters.AddWithValue("@SampleSetEndTime", Utils.SelectionContextSymbolDictionary.FindXmlFile(sampleSetEndTime));
                        SqliteParameter isDeltaParam = command.Parameters.AddWithValue("@IsDelta", hostsessionRecursiveResult);
                        var sessionDBID = command.Parameters.AddWithValue($"@{DbFields.SessionDBID}", sessionId);
                        command.Parameters.AddWithValue("@BucketSizeMS", hostsessionSummarizerSize);

                        command.ExecuteNonQuery();

                        trans.Commit();
                    }
                }
            });
        }

        public BitmapLayout QuoteDrive(int sessionId)
        {
            var bitmapApplication = new IconConverter(sessionId, this);

            // Each bitmap handle subscribes to CloseComponent, and its close action runs when its
            // session is cleared. Handlers are never unsubscribed here.
            CloseComponent += (sender, args) =>
            {
                if (bitmapApplication.PublishGroup == args.SessionDbID)
                    bitmapApplication.NavigateControl();
            };

            return bitmapApplication;
        }

        #endregion
        #endregion

    }
}
