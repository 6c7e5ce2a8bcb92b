using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Data.Sqlite;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace CoreLib
{
    /// <summary>
    /// The master storage: one database in the store root that lists the sessions and the files
    /// that hold each session's samples, the cache of those files, and the squads kept beside
    /// them.
    /// </summary>
    public class ToolboxList : WindowResolver
    {
        /// <summary>
        /// How long one session file runs: a year, a month, a week, a day, an hour or five minutes.
        /// </summary>
        public enum ResourceInvoker
        {
            colorInstance,
            nextAddress,
            rootNode,
            nameAvailable,
            queryHandle,
            versionHeader
        }

        /// <summary>
        /// File name of the master database in the store root.
        /// </summary>
        internal const string xu = "Master.sdb";

        private const string SnapshotQuery =
            "SELECT s.ID, s.SessionID, MIN(f.StartTicks), MAX(f.EndTicks), s.OriginalTarget, s.PersistenceMode, s.DynamicDnsMode, " +
            "s.MagnetoID, s.SentinelID, s.HubSentinelID, s.HubSessionID, s.CollectorMode FROM Sessions s " +
            "LEFT JOIN SessionFiles f ON f.SessionID = s.SessionID";

        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        private ToolboxList(string storePath, Action<Exception> errorHandler, Action<DirectoryType, Exception> fileErrorHandler)
        {
            PublishGroup += exception => errorHandler?.Invoke(exception);
            SaveServer(storePath);
            Database = new DirectoryType(xu, storePath, true, DirectoryEventArgs.rootNode);
            DatabaseCache = new PaneSet(Database, null, cancellation.Token, fileErrorHandler);
            SquadStorage = new StreamScope(Database, errorHandler);
            AlertConfigStorage = new AlertConfigStore(Database);
        }

        public event Action<Exception> PublishGroup;

        public DirectoryType Database { get; }

        public PaneSet DatabaseCache { get; }

        public StubConverter LegacyStorage { get; private set; }

        public PluginType AlertConfigStorage { get; }

        public SolutionAttribute SquadStorage { get; }

        /// <summary>
        /// True once the store is disposed.
        /// </summary>
        public bool ClearIcon { get; private set; }

        public static ToolboxList SaveTextFile(string storePath, Action<Exception> errorHandler,
            Action<DirectoryType, Exception> fileErrorHandler, bool migrationEnabled, StoreScope storageManager, Action onStarted)
        {
            return new ToolboxList(storePath, errorHandler, fileErrorHandler);
        }

        /// <summary>
        /// Makes the master database file in the store folder, with its tables, when it is not
        /// there.
        /// </summary>
        public static void SaveServer(string storePath)
        {
            Directory.CreateDirectory(storePath);
            using (var connection = StoreScope.ListDevice(Path.Combine(storePath, xu)))
            {
                connection.Open();
                Run(connection,
                    "CREATE TABLE IF NOT EXISTS Sessions (ID INTEGER PRIMARY KEY, SessionID TEXT UNIQUE, OriginalTarget TEXT, " +
                    "CollectorMode INTEGER, PersistenceMode INTEGER, DynamicDnsMode INTEGER, FinalHopOnly INTEGER, MagnetoID TEXT, " +
                    "SentinelID TEXT, HubSentinelID INTEGER, HubSessionID INTEGER);" +
                    "CREATE TABLE IF NOT EXISTS SessionFiles (SessionDbID INTEGER, FileName TEXT, Folder TEXT, StartTicks INTEGER, " +
                    "EndTicks INTEGER, SessionID TEXT, UNIQUE (Folder, FileName));");
            }
        }

        /// <summary>
        /// Stores the session's record, a new one or the changed fields of a known one, and gives
        /// its database ID.
        /// </summary>
        public int DeleteBitmap(Activator session)
        {
            return Database.SaveServer(connection =>
            {
                Run(connection,
                    "INSERT INTO Sessions (SessionID, OriginalTarget, CollectorMode, PersistenceMode, DynamicDnsMode, FinalHopOnly, " +
                    "MagnetoID, SentinelID, HubSentinelID, HubSessionID) VALUES ($id, $target, $collectorMode, $persistenceMode, " +
                    "$dnsMode, $finalHopOnly, $magnetoId, $sentinelId, $hubSentinelId, $hubSessionId) ON CONFLICT (SessionID) DO UPDATE SET " +
                    "OriginalTarget = $target, CollectorMode = $collectorMode, PersistenceMode = $persistenceMode, DynamicDnsMode = $dnsMode, " +
                    "FinalHopOnly = $finalHopOnly, MagnetoID = $magnetoId, SentinelID = $sentinelId, HubSentinelID = $hubSentinelId, " +
                    "HubSessionID = $hubSessionId",
                    ("$id", session.SessionID), ("$target", session.OriginalTarget), ("$collectorMode", (int)session.CollectorMode),
                    ("$persistenceMode", (int)session.PersistenceMode), ("$dnsMode", (int)session.DynamicDnsMode),
                    ("$finalHopOnly", session.FinalHopOnly), ("$magnetoId", session.MagnetoID), ("$sentinelId", session.SentinelID),
                    ("$hubSentinelId", session.HubSentinelID), ("$hubSessionId", session.HubSessionID));
                return Convert.ToInt32(Scalar(connection, "SELECT ID FROM Sessions WHERE SessionID = $id", ("$id", session.SessionID)));
            });
        }

        /// <summary>
        /// Files a session's files in the cache under its IDs; with store set they are also
        /// written to the master list.
        /// </summary>
        public void FreeSelection(PartitionType partition, bool store)
        {
            foreach (var file in partition.colorInstance)
            {
                file.SessionDbID = partition.xr;
                file.SessionID = partition.xs;
                DatabaseCache.FindAssistant(file, partition.xs);
                if (!store)
                    continue;
                DateTimeRange range;
                using (var loader = file.UnregisterPlugin())
                    range = loader.FindXmlFile;
                Database.SaveServer(connection => Run(connection,
                    "INSERT OR REPLACE INTO SessionFiles (SessionDbID, FileName, Folder, StartTicks, EndTicks, SessionID) " +
                    "VALUES ($dbId, $file, $folder, $start, $end, $id)",
                    ("$dbId", partition.xr), ("$file", file.FileName), ("$folder", file.AllocateFile),
                    ("$start", Utils.SelectionContextSymbolDictionary.FindXmlFile(range.Start)),
                    ("$end", Utils.SelectionContextSymbolDictionary.FindXmlFile(range.End)), ("$id", partition.xs)));
            }
        }

        /// <summary>
        /// A session file for one period, in the period's folder.
        /// </summary>
        public DirectoryType GenerateServer(DateTimeRange period, string folderName, string fileName, string sessionId, bool connect)
        {
            var file = new DirectoryType(fileName, folderName, connect, DirectoryEventArgs.colorInstance) { SessionID = sessionId };
            using (var loader = file.UnregisterPlugin())
            {
                loader.NavigateControl = period.Start;
                loader.AllocateFile = period.End;
            }
            return file;
        }

        /// <summary>
        /// The session file at the given path, running from start; with store set it is also
        /// written to the master list.
        /// </summary>
        public DirectoryType GenerateEditor(string sessionId, string filePath, bool connect, DateTime start, bool store)
        {
            var file = GenerateServer(new DateTimeRange(start, start), new DirectoryInfo(Path.GetDirectoryName(filePath)).Name,
                Path.GetFileName(filePath), sessionId, connect);
            if (store)
                FreeSelection(new PartitionType { xr = DisableDatabase(sessionId).Item1, xs = sessionId, colorInstance = { file } }, true);
            return file;
        }

        /// <summary>
        /// The newest file of a session.
        /// </summary>
        public DirectoryType AttachReference(string sessionId) => DatabaseCache.UncheckPane(sessionId);

        public List<DirectoryType> AddOutline(string sessionId, DateTime start, DateTime end, bool excludeLive)
            => DatabaseCache.QuoteBookmark(sessionId, start, end, excludeLive);

        public List<DirectoryType> AddOutline(string sessionId, DateTimeRange range, bool excludeLive)
            => AddOutline(sessionId, range.Start, range.End, excludeLive);

        public PathDictionary ProcessView(string sessionId) => DatabaseCache.QuoteDrive(sessionId);

        /// <summary>
        /// The ad hoc sessions past the newest count of them.
        /// </summary>
        public List<string> AttachMemory(int count)
            => UncheckPane().Where(snapshot => snapshot.PersistenceMode == SessionPersistenceMode.AdHoc)
                .OrderByDescending(snapshot => snapshot.EndTime).Skip(count).Select(snapshot => snapshot.SessionID).ToList();

        public Assembly NavigateBitmap(SqliteDataReader reader)
        {
            DateTime Time(int column) => reader.IsDBNull(column) ? DateTime.MinValue : Utils.SelectionContextSymbolDictionary.DisableDatabase(reader.GetInt64(column));
            string Text(int column) => reader.IsDBNull(column) ? string.Empty : reader.GetString(column);
            return new Assembly(reader.GetInt64(0), reader.GetString(1), Time(2), Time(3), Text(4), Text(4), null,
                (SessionPersistenceMode)reader.GetInt32(5), 0, 0, (DynamicDnsMode)reader.GetInt32(6), Text(7), Text(8),
                reader.GetInt64(9), reader.GetInt64(10), (CollectorMode)reader.GetInt32(11));
        }

        public string QuoteDrive(string sessionId) => QuoteBookmark(sessionId)?.OriginalTarget;

        /// <summary>
        /// A copy of the master database file.
        /// </summary>
        public byte[] NavigateControl()
        {
            using (var stream = new System.IO.FileStream(Database.UncheckPane, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        public ISessionSnapshot[] AllocateFile(string sessionId) => Snapshots(" WHERE s.SessionID = $id GROUP BY s.ID", sessionId);

        public ISessionSnapshot[] UncheckPane() => Snapshots(" GROUP BY s.ID", null);

        public ISessionSyncState[] FindXmlFile(string sessionId)
            => AllocateFile(sessionId).Select(snapshot => (ISessionSyncState)new TreeNodeInfo
            {
                SessionUniqueID = snapshot.SessionID,
                HubSessionID = snapshot.HubSessionID,
                HubSentinelID = snapshot.HubSentinelID
            }).ToArray();

        /// <summary>
        /// The session's database ID and target; -1 and null when it is not stored.
        /// </summary>
        public (int, string) DisableDatabase(string sessionId)
        {
            var snapshot = QuoteBookmark(sessionId);
            return snapshot == null ? (-1, null) : ((int)snapshot.DbID, snapshot.OriginalTarget);
        }

        public Assembly QuoteBookmark(string sessionId) => (Assembly)AllocateFile(sessionId).FirstOrDefault();

        /// <summary>
        /// The master database's integrity check, one line a finding.
        /// </summary>
        public string[] UnregisterPlugin() => Database.ClearIcon(connection => Column(connection, "PRAGMA integrity_check"))?.ToArray() ?? new string[0];

        /// <summary>
        /// True when any session is stored.
        /// </summary>
        public bool FindAssistant() => UncheckPane().Length > 0;

        /// <summary>
        /// Forgets a session: its record and file list go, and its files leave the cache.
        /// </summary>
        public void CloseComponent(string sessionId)
        {
            IncreasePlugin(sessionId);
            DatabaseCache.ResolveBitmap(sessionId);
        }

        /// <summary>
        /// The number of sample sets kept for a session, over all its files.
        /// </summary>
        public long ClearMenuItem(string sessionId)
            => DatabaseCache.QuoteDrive(sessionId).Sum(file => file.ClearIcon(connection => (long)Scalar(connection, "SELECT COUNT(*) FROM SampleSets")));

        /// <summary>
        /// The span the session's files cover; both dates are MinValue when it has none.
        /// </summary>
        public void SearchBookmark(out DateTime start, out DateTime end, string sessionId, long hubSessionId)
        {
            var snapshot = QuoteBookmark(sessionId);
            start = snapshot?.StartTime ?? DateTime.MinValue;
            end = snapshot?.EndTime ?? DateTime.MinValue;
        }

        /// <summary>
        /// Removes the session's record and file list from the master database.
        /// </summary>
        public void IncreasePlugin(string sessionId)
        {
            Database.SaveServer(connection => Run(connection,
                "DELETE FROM SessionFiles WHERE SessionID = $id; DELETE FROM Sessions WHERE SessionID = $id", ("$id", sessionId)));
        }

        /// <summary>
        /// Removes one file of a session from the master list.
        /// </summary>
        public void AllocateMethod(string fileName, int sessionDbId)
        {
            Database.SaveServer(connection => Run(connection,
                "DELETE FROM SessionFiles WHERE FileName = $file AND SessionDbID = $dbId", ("$file", fileName), ("$dbId", sessionDbId)));
        }

        /// <summary>
        /// True when the session has no file in the legacy sessions file left.
        /// </summary>
        public bool ToggleStream(string sessionId) => !DatabaseCache.CloseComponent(sessionId);

        /// <summary>
        /// Drops the session's legacy entries from the cache; true when no session has one left.
        /// </summary>
        public bool DeleteEditor(string sessionId)
        {
            DatabaseCache.IncreasePlugin(sessionId);
            return !UncheckPane().Any(snapshot => DatabaseCache.CloseComponent(snapshot.SessionID));
        }

        /// <summary>
        /// True when the session named in the row's first column is kept in the master list.
        /// </summary>
        public bool DisconnectDatabase(ConditionInvoker row) => QuoteBookmark(Convert.ToString(row.GetValue(0))) != null;

        public void Dispose()
        {
            ClearIcon = true;
            cancellation.Cancel();
            DatabaseCache.Dispose();
            using (var loader = Database.UnregisterPlugin())
                loader.DisableDatabase(true);
        }

        private ISessionSnapshot[] Snapshots(string filter, string sessionId)
        {
            return Database.ClearIcon(connection =>
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = SnapshotQuery + filter;
                    if (sessionId != null)
                        command.Parameters.AddWithValue("$id", sessionId);
                    var snapshots = new List<ISessionSnapshot>();
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            snapshots.Add(NavigateBitmap(reader));
                    return snapshots.ToArray();
                }
            }) ?? new ISessionSnapshot[0];
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, (string, object)[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        internal static void Run(SqliteConnection connection, string sql, params (string, object)[] parameters)
        {
            using (var command = Command(connection, sql, parameters))
                command.ExecuteNonQuery();
        }

        internal static object Scalar(SqliteConnection connection, string sql, params (string, object)[] parameters)
        {
            using (var command = Command(connection, sql, parameters))
                return command.ExecuteScalar();
        }

        internal static List<string> Column(SqliteConnection connection, string sql, params (string, object)[] parameters)
        {
            var values = new List<string>();
            using (var command = Command(connection, sql, parameters))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    values.Add(reader.GetString(0));
            return values;
        }
    }
}
