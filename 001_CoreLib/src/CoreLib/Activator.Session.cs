using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Persistence.Sqlite;

namespace CoreLib
{
    public partial class Activator : ActivityInvoker
    {
        private readonly StoreScope storageManager;
        private readonly Action<Exception> errorHandler;
        private readonly ToolboxList masterStorage;
        private readonly List<ExceptionBundle> exceptionBundles = new List<ExceptionBundle>();
        private DirectoryType sessionFile;

        /// <summary>
        /// A controller for the session kept in the given file; its writes go through the store's
        /// queue into the file that holds each write's time.
        /// </summary>
        public Activator(StoreScope storageManager, Action<Exception> errorHandler, DirectoryType sessionFile, ToolboxList masterStorage)
        {
            this.storageManager = storageManager;
            this.errorHandler = errorHandler;
            this.sessionFile = sessionFile;
            this.masterStorage = masterStorage;
            AggregateSampleRequests = new ConditionSerializer(sessionFile, errorHandler, this, masterStorage);
        }

        public event ProjectEditor PublishGroup;
        public event Action QuoteDrive;
        public event Action<ProcessEditor> NavigateControl;

        public int DbID => sessionFile.SessionDbID;
        public string SessionID { get; set; }
        public long HubSessionID { get; set; }
        public string SentinelID { get; set; }
        public long HubSentinelID { get; set; }
        public string MagnetoID { get; set; }
        public CollectorMode CollectorMode { get; set; }
        public string OriginalTarget { get; set; }
        public SessionPersistenceMode PersistenceMode { get; private set; }
        public DynamicDnsMode DynamicDnsMode { get; private set; }
        public bool FinalHopOnly { get; private set; }
        public int AdHocLoadCycles { get; private set; }
        public SymbolStack AggregateSampleRequests { get; private set; }
        public bool IsSummaryRunning { get; set; }

        /// <summary>
        /// Set once the controller is closed; the store drops its queued writes from then on.
        /// </summary>
        public bool rootNode { get; private set; }
        public bool IsDisposed => rootNode;
        public bool DisposeProcess => rootNode;
        public StoreScope NavigateDisk => storageManager;
        public DirectoryType DelegateSessionDb => sessionFile;

        /// <summary>
        /// Takes the stored record of the session; false when the master storage has none.
        /// </summary>
        public bool AttachMemory(string sessionId, bool flag)
        {
            var snapshot = masterStorage.QuoteBookmark(sessionId);
            if (snapshot == null)
                return false;
            SessionID = snapshot.SessionID;
            OriginalTarget = snapshot.OriginalTarget;
            SentinelID = snapshot.SentinelID;
            HubSentinelID = snapshot.HubSentinelID;
            MagnetoID = snapshot.MagnetoID;
            HubSessionID = snapshot.HubSessionID;
            CollectorMode = snapshot.CollectorMode;
            PersistenceMode = snapshot.PersistenceMode;
            DynamicDnsMode = snapshot.DynamicDnsMode;
            return true;
        }

        /// <summary>
        /// The session file for a time (Unix milliseconds); a time past the known files gets a new
        /// file for its period.
        /// </summary>
        public DirectoryType FormatPackage(string sessionId, long timeStamp)
        {
            var time = Utils.SelectionContextSymbolDictionary.DisableDatabase(timeStamp);
            var file = masterStorage.DatabaseCache.UnregisterPlugin(sessionId, time, time);
            if (file != null)
                return file;
            var path = storageManager.ProcessView(OriginalTarget, sessionId, time);
            file = masterStorage.GenerateServer(storageManager.IncreasePane(time), new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(path)).Name,
                System.IO.Path.GetFileName(path), sessionId, true);
            masterStorage.FreeSelection(new PartitionType { xr = DbID, xs = sessionId, colorInstance = { file } }, true);
            return sessionFile = file;
        }

        /// <summary>
        /// Runs after the store has written a batch of this session.
        /// </summary>
        public void JoinMenuItem() => QuoteDrive?.Invoke();

        /// <summary>
        /// Closes the controller: later queued writes are dropped.
        /// </summary>
        public void AttachReference() => rootNode = true;

        public void CloseServer() => AttachReference();

        public void AllocateFile(SessionPersistenceMode mode)
        {
            PersistenceMode = mode;
            masterStorage.DeleteBitmap(this);
        }

        public void DisableDatabase(DynamicDnsMode mode)
        {
            DynamicDnsMode = mode;
            masterStorage.DeleteBitmap(this);
        }

        public void UncheckPane(bool finalHopOnly)
        {
            FinalHopOnly = finalHopOnly;
            masterStorage.DeleteBitmap(this);
        }

        /// <summary>
        /// Writes the sample sets not written yet, or all of them; false when there was none.
        /// </summary>
        public bool FindXmlFile(TreeNodeInvoker toolbox, Hosts hosts, bool all = true)
        {
            var sampleSets = toolbox.SampleSets.IncreasePane.Where(sampleSet => all || sampleSet.DbID == 0).ToList();
            SaveServer(hosts);
            SelectMenuItem(toolbox, sampleSets);
            return sampleSets.Count > 0;
        }

        public void QuoteBookmark(TreeNodeInvoker toolbox, Hosts hosts, ProgressInfo progress)
            => DeleteVector(toolbox, hosts, DateTime.MinValue, DateTime.MaxValue);

        /// <summary>
        /// Releases the session file's connection.
        /// </summary>
        public void UnregisterPlugin()
        {
            using (var loader = sessionFile.UnregisterPlugin())
                loader.DisableDatabase(false);
        }

        public void FindAssistant(ActivityConverter route, TreeNodeInvoker toolbox, Hosts hosts)
        {
            toolbox.Routes.QuoteBookmark(route);
            foreach (var hop in route.Hosts)
                DeleteBitmap(hop.Value);
        }

        public void CloseComponent(ProcessEditor sampleSet, TreeNodeInvoker toolbox, Hosts hosts, long traceNumber)
        {
            sampleSet.TraceNumber = traceNumber;
            ClearMenuItem(sampleSet, toolbox, hosts);
        }

        /// <summary>
        /// Queues one sample set: its route, time and the latency of each hop.
        /// </summary>
        public void ClearMenuItem(ProcessEditor sampleSet, TreeNodeInvoker toolbox, Hosts hosts)
        {
            var timeStamp = Utils.SelectionContextSymbolDictionary.FindXmlFile(sampleSet.TraceDatime);
            storageManager.ClearIcon(sessionId => file =>
            {
                var insert = file.ResolveBitmap<SampleSetInsert>();
                insert.RouteParam.Value = sampleSet.PublishGroup.DbID;
                insert.DateTimeParam.Value = timeStamp;
                insert.LatenciesParam.Value = sampleSet.HostLatencies.SelectMany(hop =>
                    BitConverter.GetBytes(hop.Key).Concat(BitConverter.GetBytes(hop.Value))).ToArray();
                sampleSet.DbID = insert.ClearMenuItem();
                NavigateControl?.Invoke(sampleSet);
            }, SessionID, timeStamp);
        }

        public void SelectMenuItem(TreeNodeInvoker toolbox, List<ProcessEditor> sampleSets)
        {
            foreach (var sampleSet in sampleSets)
                ClearMenuItem(sampleSet, toolbox, null);
        }

        public ProcessEditor[] SearchBookmark(TreeNodeInvoker toolbox, Hosts hosts, long fromId, long toId, int count)
        {
            return sessionFile.ClearIcon(connection =>
            {
                var query = sessionFile.ResolveBitmap<AspectEventArgs>();
                query.SessionParam.Value = DbID;
                query.StartDbIDParam.Value = fromId;
                query.EndDbIDParam.Value = toId;
                query.LimitParam.Value = count;
                return ReadSampleSets(query, toolbox, new List<long>());
            })?.ToArray() ?? new ProcessEditor[0];
        }

        public ArraySegment<ProcessEditor> SearchBookmark(TreeNodeInvoker toolbox, Hosts hosts, DateTime start, DateTime end)
        {
            var sampleSets = ReadRange(sessionFile, toolbox, start, end, 0, -1, new List<long>());
            return new ArraySegment<ProcessEditor>(sampleSets.ToArray());
        }

        /// <summary>
        /// The times of the first and the last sample set kept; MinValue when there is none.
        /// </summary>
        public void IncreasePlugin(TreeNodeInvoker toolbox, Hosts hosts, out DateTime start, out DateTime end)
        {
            start = Bound<ToolbarTable>(table => table.SessionParam.Value = DbID);
            end = Bound<ViewManager>(table => table.SessionParam.Value = DbID);
        }

        /// <summary>
        /// Loads every sample set kept in the given file.
        /// </summary>
        public void IncreasePlugin(TreeNodeInvoker toolbox, Hosts hosts, DirectoryType file)
        {
            using (var loader = file.UnregisterPlugin())
                Load(toolbox, ReadRange(file, toolbox, loader.NavigateControl, loader.AllocateFile, 0, -1, new List<long>()));
        }

        public ActivityConverter ResolveBitmap(TreeNodeInvoker toolbox, Hosts hosts, long routeDbId) => toolbox.Routes.UnregisterPlugin(routeDbId);

        /// <summary>
        /// The last routes taken, at most count of them.
        /// </summary>
        public List<ActivityConverter> ClearIcon(TreeNodeInvoker toolbox, Hosts hosts, int count)
        {
            var routes = toolbox.Routes.NavigateControl;
            return routes.Skip(Math.Max(0, routes.Count - count)).ToList();
        }

        /// <summary>
        /// Loads the sample sets of a time range, with some before it, into the toolbox and reports
        /// the routes it lacks; a negative maximum loads them all.
        /// </summary>
        public void DeleteVector(TreeNodeInvoker toolbox, Hosts hosts, DateTime start, DateTime end, int extraSamplesBefore = 0, int maxSamplesToLoad = -1)
        {
            var missingRoutes = new List<long>();
            foreach (var file in masterStorage.AddOutline(SessionID, start, end, false) ?? new List<DirectoryType> { sessionFile })
                Load(toolbox, ReadRange(file, toolbox, start, end, extraSamplesBefore, maxSamplesToLoad, missingRoutes));
            AdHocLoadCycles++;
            PublishGroup?.Invoke(missingRoutes.Distinct().Select(id => (int)id).ToArray(), new int[0], 0, new Exception[0]);
        }

        public void SaveServer(Hosts hosts)
        {
            if (hosts != null)
                foreach (var host in hosts.GetHostsCopy())
                    DeleteBitmap(host);
        }

        /// <summary>
        /// The route that was taken at the given time.
        /// </summary>
        public ActivityConverter SaveTextFile(TreeNodeInvoker toolbox, Hosts hosts, DateTime time)
        {
            var routeDbId = sessionFile.ClearIcon(connection =>
            {
                var query = sessionFile.ResolveBitmap<AspectLoader>();
                query.SessionParam.Value = DbID;
                query.Timestamp.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(time);
                return query.CloseComponent();
            });
            return routeDbId is long id ? toolbox.Routes.UnregisterPlugin(id) : null;
        }

        /// <summary>
        /// Removes the stored sample sets of a time range.
        /// </summary>
        public void FormatImage(TreeNodeInvoker toolbox, Hosts hosts, DateTime start, DateTime end)
        {
            foreach (var file in masterStorage.AddOutline(SessionID, start, end, false) ?? new List<DirectoryType> { sessionFile })
                file.SaveServer(connection =>
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "DELETE FROM SampleSets WHERE DateTime >= $start AND DateTime <= $end";
                        command.Parameters.AddWithValue("$start", Utils.SelectionContextSymbolDictionary.FindXmlFile(start));
                        command.Parameters.AddWithValue("$end", Utils.SelectionContextSymbolDictionary.FindXmlFile(end));
                        command.ExecuteNonQuery();
                    }
                });
        }

        /// <summary>
        /// Writes a comment: a new one is inserted, a known one updated.
        /// </summary>
        public void FreeSelection(OutlineDictionary comment)
        {
            sessionFile.SaveServer(connection =>
            {
                if (comment.DbID == 0)
                {
                    var insert = sessionFile.ResolveBitmap<CommentInsert>();
                    insert.SessionIDParam.Value = DbID;
                    insert.ContentsParam.Value = comment.Contents;
                    insert.DateParam.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(comment.Date);
                    insert.CommentIDParam.Value = comment.CommentID;
                    insert.UpdateNumberParam.Value = comment.UpdateNumber;
                    comment.DbID = insert.ClearMenuItem();
                    return;
                }
                var update = sessionFile.ResolveBitmap<QueueFactory>();
                update.IDParam.Value = comment.DbID;
                update.CommentIDParam.Value = comment.CommentID;
                update.ContentsParam.Value = comment.Contents;
                update.UpdateNumberParam.Value = comment.UpdateNumber;
                update.DeletedParam.Value = comment.Deleted ? 1 : 0;
                update.DateParam.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(comment.Date);
                update.FindXmlFile();
            });
        }

        /// <summary>
        /// Marks a comment as sent to the hub under its hub ID.
        /// </summary>
        public void GenerateEditor(int commentDbId)
        {
            sessionFile.SaveServer(connection =>
            {
                var update = sessionFile.ResolveBitmap<ContextHelper>();
                update.IDParam.Value = commentDbId;
                update.CommentIDParam.Value = commentDbId;
                update.UpdateNumberParam.Value = 0L;
                update.FindXmlFile();
            });
        }

        public void EnableVector() => JoinMenuItem();

        public void GenerateServer() => masterStorage.DeleteBitmap(this);

        /// <summary>
        /// Writes one host: a new one is inserted, a known one updated.
        /// </summary>
        public void DeleteBitmap(ViewScope host)
        {
            sessionFile.SaveServer(connection =>
            {
                if (host.DbID == 0)
                {
                    var insert = sessionFile.ResolveBitmap<HostInsert>();
                    insert.IPParam.Value = host.IPAddress?.ToString();
                    insert.DNSParam.Value = host.HostName;
                    insert.DescriptionParam.Value = host.AliasName;
                    insert.HostIDParam.Value = host.HostID;
                    insert.UpdateNumber.Value = host.UpdateNumber;
                    host.DbID = insert.ClearMenuItem();
                    return;
                }
                var update = sessionFile.ResolveBitmap<PartitionEditor>();
                update.IDParam.Value = host.DbID;
                update.IPParam.Value = host.IPAddress?.ToString();
                update.DNSParam.Value = host.HostName;
                update.DescriptionParam.Value = host.AliasName;
                update.HostIDParam.Value = host.HostID;
                update.UpdateNumber.Value = host.UpdateNumber;
                update.FindXmlFile();
            });
        }

        public void ListDevice() => masterStorage.DatabaseCache.ResolveBitmap(SessionID);

        public void ProcessView() => masterStorage.DatabaseCache.SaveTextFile(SessionID);

        public void FindAction(long bundleId, ExceptionBundle bundle)
        {
            lock (exceptionBundles)
                exceptionBundles.Add(bundle);
        }

        public List<ExceptionBundle> RegisterComponent()
        {
            lock (exceptionBundles)
                return exceptionBundles.ToList();
        }

        /// <summary>
        /// Keeps the ID of the last sample set the hub has taken.
        /// </summary>
        public void IncreasePane(long lastHubSampleSetId)
        {
            sessionFile.SaveServer(connection =>
            {
                var update = sessionFile.ResolveBitmap<ImageProvider>();
                update.IDParam.Value = (long)DbID;
                update.LastHubSampleSetIDParam.Value = lastHubSampleSetId;
                update.FindXmlFile();
            });
        }

        private DateTime Bound<T>(Action<T> bind) where T : FormQueue
        {
            var value = sessionFile.ClearIcon(connection =>
            {
                var query = sessionFile.ResolveBitmap<T>();
                bind(query);
                return query.CloseComponent();
            });
            return value is long time ? Utils.SelectionContextSymbolDictionary.DisableDatabase(time) : DateTime.MinValue;
        }

        private List<ProcessEditor> ReadRange(DirectoryType file, TreeNodeInvoker toolbox, DateTime start, DateTime end, int extraSamplesBefore,
            int maxSamplesToLoad, List<long> missingRoutes)
        {
            return file.ClearIcon(connection =>
            {
                var query = file.ResolveBitmap<ViewConverter>();
                query.SessionParam.Value = DbID;
                query.StartTimeParam.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(start);
                query.EndTimeParam.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(end);
                query.ExtraSamplesBeforeParam.Value = extraSamplesBefore;
                query.MaxSamplesToLoad.Value = maxSamplesToLoad < 0 ? int.MaxValue : maxSamplesToLoad;
                return ReadSampleSets(query, toolbox, missingRoutes);
            }) ?? new List<ProcessEditor>();
        }

        /// <summary>
        /// Rows of sample set ID, route ID, time and the hop latencies (hop number, latency pairs).
        /// A row whose route is not known is left out and its route ID noted.
        /// </summary>
        private static List<ProcessEditor> ReadSampleSets(FormQueue query, TreeNodeInvoker toolbox, List<long> missingRoutes)
        {
            var sampleSets = new List<ProcessEditor>();
            using (var reader = query.DisableDatabase())
                while (reader.Read())
                {
                    var route = toolbox.Routes.UnregisterPlugin(reader.GetInt64(ViewConverter.SecondColumn));
                    if (route == null)
                    {
                        missingRoutes.Add(reader.GetInt64(ViewConverter.SecondColumn));
                        continue;
                    }
                    var sampleSet = new ProcessEditor(false, Utils.SelectionContextSymbolDictionary.DisableDatabase(reader.GetInt64(ViewConverter.ThirdColumn)), TimeSpan.Zero, route)
                    {
                        DbID = reader.GetInt32(ViewConverter.FirstColumn)
                    };
                    var latencies = (byte[])reader[ViewConverter.FourthColumn];
                    for (var offset = 0; offset + 6 <= latencies.Length; offset += 6)
                        sampleSet.HostLatencies[BitConverter.ToUInt16(latencies, offset)] = BitConverter.ToSingle(latencies, offset + 2);
                    sampleSets.Add(sampleSet);
                }
            return sampleSets;
        }

        private static void Load(TreeNodeInvoker toolbox, List<ProcessEditor> sampleSets)
        {
            foreach (var sampleSet in sampleSets)
                toolbox.SampleSets.EnableVector(sampleSet);
        }
    }
}
