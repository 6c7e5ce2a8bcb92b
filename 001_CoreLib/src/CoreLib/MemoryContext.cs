/*
 * Manages a session database file found at a given path. ClearMenuItem opens the file only if it
 * exists, upgrades its schema one step at a time to version 17, and can start a background loop
 * that splits each session's data into time-window target files registered with _masterStorage.
 * The static useLegacySessionsFile flag is shared by all instances: several public methods return
 * early while it is false, and Dispose, finished runs and failed schema checks clear it. Most
 * database steps are small nested classes that hold their inputs and outputs; a method of that
 * class is passed as a delegate to xe.ClearIcon or SaveServer (or to a target's), which call it
 * with a SqliteConnection, and the caller then reads the results back from the object's fields.
 * RunMigration drives UnregisterPlugin, which drives SplitSession, which drives MoveSessionData;
 * all three poll cancellationSource, and CloseComponent fires when the file is finished, either
 * from that loop or from the separate CleanupWatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Seldevel.Common;

namespace CoreLib
{
    public partial class MemoryContext : StubConverter, IDisposable
    {
        /// <summary>
        /// Built in the constructor from the file name of the path. Every query on the source file
        /// goes through it, as a delegate handed to ClearIcon or SaveServer or as a prepared object
        /// from ResolveBitmap. Dispose sets it to null, so no query method may run after Dispose;
        /// any call through it would then throw NullReferenceException.
        /// </summary>
        public DirectoryType xe;
        /// <summary>
        /// Error callback for exceptions caught by the query methods, the migration loop, the
        /// cleanup watcher and OnError. Every call uses ?.Invoke, so while it is null those errors
        /// are dropped without a trace.
        /// </summary>
        public Action<Exception> xf;
        /// <summary>
        /// The version this code upgrades to and accepts. SchemaUpgrade refuses a file that reports
        /// a higher number and runs every step above the stored one. The literal 17 is written out
        /// again in WriteSchemaVersion and SchemaUpgrade, so a change to the schema version has to
        /// be made in those places as well as here.
        /// </summary>
        private const int SchemaVersion = 17;

        /// <summary>
        /// Definitions that CreateIndexes applies after extendedIndexes and that schema step 11
        /// applies on its own. Each entry turns into one command with the same text assembly used
        /// in both places.
        /// </summary>
        private static readonly List<IndexDefinition> baseIndexes = new List<IndexDefinition>();

        /// <summary>
        /// Three keys, each with its own list, and every list starts with the same
        /// PublishGroup(19944) entry. CreateTables and schema step 9 format each key together with
        /// its list, joined by the PublishGroup(304) separator, into the PublishGroup(19679) text
        /// and run one command per key.
        /// </summary>
        private static readonly Dictionary<string, string[]> settingsTables = new Dictionary<string, string[]>
        {
            {
                ViewTree.PublishGroup(19899),
                new[]
                {
                    ViewTree.PublishGroup(19944),
                    ViewTree.PublishGroup(20017),
                    ViewTree.PublishGroup(20070)
                }
            },

            {
                ViewTree.PublishGroup(20129),
                new[]
                {
                    ViewTree.PublishGroup(19944),
                    ViewTree.PublishGroup(20168),
                    ViewTree.PublishGroup(20221)
                }
            },

            {
                ViewTree.PublishGroup(20302),
                new[]
                {
                    ViewTree.PublishGroup(19944),
                    ViewTree.PublishGroup(20341),
                    ViewTree.PublishGroup(20398),
                    ViewTree.PublishGroup(20455),
                    ViewTree.PublishGroup(20512),
                    ViewTree.PublishGroup(20565),
                    ViewTree.PublishGroup(20618),
                    ViewTree.PublishGroup(20677),
                    ViewTree.PublishGroup(20750),
                    ViewTree.PublishGroup(20791),
                    ViewTree.PublishGroup(20842)
                }
            }
        };

        /// <summary>
        /// Applied first by CreateIndexes, and on its own by schema step 12.
        /// </summary>
        private static readonly List<IndexDefinition> extendedIndexes = new List<IndexDefinition>();

        /// <summary>
        /// Thirteen keys formatted the same way as settingsTables. CreateTables runs these before
        /// the settings ones, while schema step 9 uses only settingsTables. Several entries recur
        /// under different keys (19944, 22368, 22082, 21846, 23109), and most lists open with
        /// 19944, so changing one of those lookups changes the commands for every key that lists
        /// it.
        /// </summary>
        private static readonly Dictionary<string, string[]> schemaTables = new Dictionary<string, string[]>
        {
            {
                ViewTree.PublishGroup(20917),
                new[]
                {
                    ViewTree.PublishGroup(20934),
                    ViewTree.PublishGroup(21007),
                    ViewTree.PublishGroup(21044),
                    ViewTree.PublishGroup(21089),
                    ViewTree.PublishGroup(21118),
                    ViewTree.PublishGroup(21203),
                    ViewTree.PublishGroup(21288),
                    ViewTree.PublishGroup(21371),
                    ViewTree.PublishGroup(21400),
                    ViewTree.PublishGroup(21431),
                    ViewTree.PublishGroup(21512),
                    ViewTree.PublishGroup(21575),
                    ViewTree.PublishGroup(21654)
                }
            },

            {
                ViewTree.PublishGroup(12197),
                new[]
                {
                    ViewTree.PublishGroup(20934),
                    ViewTree.PublishGroup(21707),
                    ViewTree.PublishGroup(21738),
                    ViewTree.PublishGroup(21765),
                    ViewTree.PublishGroup(21800)
                }
            },

            {
                ViewTree.PublishGroup(21829),
                new[]
                {
                    ViewTree.PublishGroup(19944),
                    ViewTree.PublishGroup(21846),
                    ViewTree.PublishGroup(21895),
                    ViewTree.PublishGroup(21956),
                    ViewTree.PublishGroup(22015),
                    ViewTree.PublishGroup(22082),
                    ViewTree.PublishGroup(22129),
                    ViewTree.PublishGroup(22176),
                    ViewTree.PublishGroup(22231),
                    ViewTree.PublishGroup(22294)
                }
            },

            {
                ViewTree.PublishGroup(22343),
                new[]
                {
                    ViewTree.PublishGroup(19944),
                    ViewTree.PublishGroup(22368),
                    ViewTree.PublishGroup(22405),
                    ViewTree.PublishGroup(22462)
                }
            },

            {
                ViewTree.PublishGroup(22509),
                new[]
                {
                    ViewTree.PublishGroup(19944),
                    ViewTree.PublishGroup(22368),
                    ViewTree.PublishGroup(22552),
                    ViewTree.PublishGroup(22601)
                }
            },

            {
                ViewTree.PublishGroup(22656),
                new[]
                {
                    ViewTree.PublishGroup(19944),
                    ViewTree.PublishGroup(22368),
                    ViewTree.PublishGroup(22552),
                    ViewTree.PublishGroup(22693),
                    ViewTree.PublishGroup(22742)
                }
            },

            {
                ViewTree.PublishGroup(22801),
                new[]
                {
                    ViewTree.PublishGroup(19944),
                    ViewTree.PublishGroup(21846),
                    ViewTree.PublishGroup(22836)
                }
            },

            {
                ViewTree.PublishGroup(22877),
                new[]
                {
                    ViewTree.PublishGroup(19944),
                    ViewTree.PublishGroup(21846),
                    ViewTree.PublishGroup(22082),
                    ViewTree.PublishGroup(22129)
                }
            },

            {
                ViewTree.PublishGroup(22912),
                new[]
                {
                    ViewTree.PublishGroup(19944),
                    ViewTree.PublishGroup(22925),
                    ViewTree.PublishGroup(22962),
                    ViewTree.PublishGroup(23031)
                }
            },

            {
                ViewTree.PublishGroup(23082),
                new[]
                {
                    ViewTree.PublishGroup(19944),
                    ViewTree.PublishGroup(22082),
                    ViewTree.PublishGroup(23109),
                    ViewTree.PublishGroup(23158),
                    ViewTree.PublishGroup(23203),
                    ViewTree.PublishGroup(23264)
                }
            },

            {
                ViewTree.PublishGroup(23323),
                new[]
                {
                    ViewTree.PublishGroup(19944),
                    ViewTree.PublishGroup(22925),
                    ViewTree.PublishGroup(23109),
                    ViewTree.PublishGroup(23031),
                    ViewTree.PublishGroup(23352)
                }
            },

            {
                ViewTree.PublishGroup(23411),
                new[]
                {
                    ViewTree.PublishGroup(19944),
                    ViewTree.PublishGroup(23450),
                    ViewTree.PublishGroup(23109),
                    ViewTree.PublishGroup(22082),
                    ViewTree.PublishGroup(22129)
                }
            },

            {
                ViewTree.PublishGroup(23503),
                new[]
                {
                    ViewTree.PublishGroup(23546),
                    ViewTree.PublishGroup(23587)
                }
            }
        };

        /// <summary>
        /// Passed as the migrate flag when RunMigration calls UnregisterPlugin.
        /// MigrationStarter.Run overwrites it with the value given to AllocateFile just before the
        /// loop starts.
        /// </summary>
        private bool migrationEnabled;
        /// <summary>
        /// Optional callback invoked once by RunMigration, after the flag check and before its
        /// schema upgrade.
        /// </summary>
        private Action migrationStarted;
        /// <summary>
        /// Set by AllocateFile. Its Running status decides whether AllocateFile starts a second
        /// loop and whether Dispose or AllocateFile(false) cancel it.
        /// </summary>
        private Task migrationTask;
        /// <summary>
        /// One source for the whole object. Its token is passed to StartNew for the migration task
        /// and is polled by RunMigration, SplitSession and MoveSessionData; cancelling it ends
        /// those loops at their next check. The CleanupWatcher runs on a token of its own and is
        /// not affected by it.
        /// </summary>
        private readonly CancellationTokenSource cancellationSource = new CancellationTokenSource();
        /// <summary>
        /// Backing delegate of CloseComponent. It is invoked when RunMigration or the cleanup
        /// watcher has finished with the file, always after the flag has been cleared on those
        /// paths.
        /// </summary>
        private Action closed;
        /// <summary>
        /// Static, so one value is shared by every instance and every thread. ClearMenuItem sets it
        /// from File.Exists; Dispose, failed schema checks and the finished-file paths set it to
        /// false.
        /// </summary>
        private static bool legacySessionsFileInUse;
        private ToolboxList masterStorage;
        private StoreScope storageManager;

        /// <summary>
        /// Thread-safe add and remove: each accessor reads closed, builds the combined or reduced
        /// delegate and publishes it only if closed has not changed in the meantime.
        /// </summary>
        public event Action CloseComponent
        {
            add
            {
                Action action;
                Action action2 = this.closed;
                do
                {
                    action = action2;
                    Action value2 = (Action) Delegate.Combine(action, value);
                    // CompareExchange stores value2 only if closed still equals action, and
                    // returns what closed actually held. A different return value means another
                    // thread changed the event first, so the loop repeats with that newer delegate
                    // instead of overwriting it.
                    action2 = Interlocked.CompareExchange<Action>(ref this.closed, value2, action);
                }
                while ((action2 != action));
            }
            remove
            {
                Action action;
                Action action2 = this.closed;
                do
                {
                    action = action2;
                    // Delegate.Remove returns null when the last handler is removed, which leaves
                    // closed null; the ?.Invoke calls then do nothing.
                    Action value2 = (Action) Delegate.Remove(action, value);
                    action2 = Interlocked.CompareExchange<Action>(ref this.closed, value2, action);
                }
                while ((action2 != action));
            }
        }

        /// <summary>
        /// Read at the start of QuoteDrive, SearchBookmark, AllocateFile, UncheckPane,
        /// FindAssistant, RunMigration and UpgradeSchema. While it is false these return at once,
        /// with an empty string, or with null and a routeId of -1, where a value is due.
        /// </summary>
        internal static bool useLegacySessionsFile
        {
            get
            {
                return legacySessionsFileInUse;
            }

            set
            {
                legacySessionsFileInUse = value;
            }
        }

        private ToolboxList _masterStorage
        {
            get
            {
                return this.masterStorage;
            }

            set
            {
                this.masterStorage = value;
            }
        }

        private StoreScope _storageManager
        {
            get
            {
                return this.storageManager;
            }

            set
            {
                this.storageManager = value;
            }
        }

        /// <summary>
        /// Private, so instances come only from ClearMenuItem, which runs IncreasePlugin right
        /// after construction.
        /// </summary>
        private MemoryContext(string path, StoreScope storageManager, ToolboxList masterStorage, bool migrationEnabled, Action<Exception> errorHandler, Action migrationStarted = null)
        {
            // Path.GetFileName drops the directory part, so xe is built from the bare file name,
            // an empty string, false and DirectoryEventArgs.nextAddress.
            this.xe = new DirectoryType(System.IO.Path.GetFileName(path), string.Empty, false, DirectoryEventArgs.nextAddress);
            this.migrationStarted = migrationStarted;
            this._masterStorage = masterStorage;
            this._storageManager = storageManager;
            this.migrationEnabled = migrationEnabled;
        }

        /// <summary>
        /// Returns null in two cases: when no file exists at the path, and when IncreasePlugin
        /// throws DialogDesigner. UpgradeSchema lets DialogDesigner through when the file's schema
        /// is newer than 17. In that case the exception goes to errorHandler and the static flag is
        /// cleared before returning. Exceptions of other types from IncreasePlugin are not caught
        /// here and reach the caller.
        /// </summary>
        public static MemoryContext ClearMenuItem(string path, bool migrationEnabled, StoreScope storageManager, ToolboxList masterStorage, Action<Exception> errorHandler, Action migrationStarted = null)
        {
            // The flag is set before the instance exists because UpgradeSchema and AllocateFile,
            // which IncreasePlugin calls, return at once while it is false.
            MemoryContext.useLegacySessionsFile = System.IO.File.Exists(path);
            if (MemoryContext.useLegacySessionsFile)
            {
                MemoryContext memoryContext = new MemoryContext(path, storageManager, masterStorage, migrationEnabled, errorHandler, migrationStarted);
                try
                {
                    memoryContext.IncreasePlugin(migrationEnabled);
                }
                catch (DialogDesigner ex)
                {
                    errorHandler?.Invoke(ex);
                    MemoryContext.useLegacySessionsFile = false;
                    return null;
                }
                return memoryContext;
            }
            return null;
        }

        /// <summary>
        /// Clears the shared flag, which affects every instance, then runs DisableDatabase(false)
        /// on the loader from xe.UnregisterPlugin and drops xe. A second call skips that part
        /// because of the null check. RunMigration, UpgradeSchema, SchemaUpgrade and the cleanup
        /// watcher also call this from inside their own work.
        /// </summary>
        public virtual void Dispose()
        {
            MemoryContext.useLegacySessionsFile = false;
            if (this.xe != null)
            {
                using (DirectoryType.PathLoader pathLoader = this.xe.UnregisterPlugin())
                {
                    pathLoader.DisableDatabase(false);
                    this.xe = null;
                }
            }
            // The cancel happens only while the task reports Running. The same source is polled by
            // any split or move still in progress, so those stop at their next check as well.
            if (this.migrationTask != null && ((this.migrationTask.Status == TaskStatus.Running)))
            {
                this.cancellationSource?.Cancel();
            }
        }

        /// <summary>
        /// Looks up the session's row id and file name, then calls SplitSession with fromNow true
        /// and migrate false. That writes only the window holding the current UTC time and then
        /// stops. No flag check is made here. If no row matches, sessionDbId stays -1 and fileName
        /// stays empty, and both go to SplitSession unchanged.
        /// </summary>
        public void PublishGroup(string sessionId, Seldevel.Common.DateTimeRange range)
        {
            SessionLookup sessionLookup = new SessionLookup();
            sessionLookup.owner = this;
            sessionLookup.sessionId = sessionId;
            sessionLookup.fileName = string.Empty;
            sessionLookup.sessionDbId = -1;
            this.xe.ClearIcon(new Action<SqliteConnection>(sessionLookup.Read));
            // With fromNow true, SplitSession replaces the window it computed from this converted
            // range start with the window of DateTime.UtcNow, so range.Start does not choose the
            // window.
            this.SplitSession(sessionLookup.sessionId, sessionLookup.sessionDbId, sessionLookup.fileName, Utils.SelectionContextSymbolDictionary.FindXmlFile(range.Start), true, false);
        }

        /// <summary>
        /// Returns the session id that was passed in, not a value read from the database; the
        /// lookup only supplies the row id for NavigateControl. When no row matches, Execute
        /// returns -1 and the cleaning commands then run with -1.
        /// </summary>
        public string QuoteDrive(string sessionId)
        {
            SessionIdQuery sessionIdQuery = new SessionIdQuery();
            sessionIdQuery.sessionId = sessionId;
            if (!MemoryContext.useLegacySessionsFile)
            {
                return string.Empty;
            }

            int sessionDbId = xe.ClearIcon<int>(new Func<SqliteConnection, int>(sessionIdQuery.Execute));
            NavigateControl(sessionDbId);

            return sessionIdQuery.sessionId;
        }

        /// <summary>
        /// No flag check here. SessionDataCleaner runs six commands, each formatted with the row
        /// id, in one transaction through SaveServer.
        /// </summary>
        public void NavigateControl(int sessionDbId)
        {
            SessionDataCleaner sessionDataCleaner = new SessionDataCleaner();
            sessionDataCleaner.sessionDbId = sessionDbId;
            this.xe.SaveServer(new Action<SqliteConnection>(sessionDataCleaner.Execute));
        }

        /// <summary>
        /// Runs SessionDeleter's two commands for the session id, but only while the shared flag is
        /// set.
        /// </summary>
        public void SearchBookmark(string sessionId)
        {
            SessionDeleter sessionDeleter = new SessionDeleter();
            sessionDeleter.sessionId = sessionId;
            if (!MemoryContext.useLegacySessionsFile)
            {
                return;
            }
            this.xe.SaveServer(new Action<SqliteConnection>(sessionDeleter.Execute));
        }

        /// <summary>
        /// With enabled true, starts RunMigration on a new task unless the current one is Running,
        /// and passes the task and xf to Utils.XmlFileOptionsSymbolDictionary.QuoteDrive. With
        /// enabled false, it only cancels a task that is Running; any other status is left as it
        /// is.
        /// </summary>
        public void AllocateFile(bool enabled)
        {
            MigrationStarter migrationStarter = new MigrationStarter();
            migrationStarter.owner = this;
            migrationStarter.enabled = enabled;
            if (!MemoryContext.useLegacySessionsFile)
            {
                return;
            }
            if (migrationStarter.enabled)
            {
                if (this.migrationTask != null && this.migrationTask.Status == TaskStatus.Running)
                {
                    return;
                }
                // Because the token is passed to StartNew, a cancel that comes before the task
                // starts keeps MigrationStarter.Run from running at all. After the task has
                // started, cancellation is seen only through the loops' own checks.
                this.migrationTask = Task.Factory.StartNew(new Action(migrationStarter.Run), this.cancellationSource.Token);
                Utils.XmlFileOptionsSymbolDictionary.QuoteDrive(this.migrationTask, this.xf);
                return;
            }
            else
            {
                if (this.migrationTask == null)
                {
                    return;
                }
                if (this.migrationTask.Status == TaskStatus.Running)
                {
                    this.cancellationSource?.Cancel();
                }
                return;
            }
        }

        /// <summary>
        /// Runs the query text supplied by the caller with the row id bound to the
        /// PublishGroup(17115) parameter. time comes out as DateTime.MinValue when no row is read
        /// or the query throws, as DateTime.UtcNow when the first column is NULL, and otherwise as
        /// the stored long converted back to a DateTime. Errors are passed to xf instead of being
        /// thrown.
        /// </summary>
        public void FindXmlFile(out DateTime time, int sessionDbId, string query)
        {
            TimestampQuery timestampQuery = new TimestampQuery();
            timestampQuery.query = query;
            timestampQuery.sessionDbId = sessionDbId;
            timestampQuery.result = DateTime.MinValue;
            try
            {
                this.xe.ClearIcon(new Action<SqliteConnection>(timestampQuery.Execute));
            }
            catch (Exception ex)
            {
                Action<Exception> errorHandler = this.xf;
                errorHandler?.Invoke(ex);
            }
            time = timestampQuery.result;
        }

        /// <summary>
        /// Returns true only when one row with both columns non-NULL was read. Otherwise start
        /// stays DateTime.MaxValue and end stays DateTime.MinValue. Those defaults put start after
        /// end, so a range that was not found can never contain a time. Exceptions go to xf and
        /// give false. The name argument does not reach the query.
        /// </summary>
        public bool DisableDatabase(out DateTime start, out DateTime end, string name, long id)
        {
            RangeQuery rangeQuery = new RangeQuery();
            rangeQuery.id = id;
            rangeQuery.found = false;
            rangeQuery.start = DateTime.MaxValue;
            rangeQuery.end = DateTime.MinValue;
            try
            {
                this.xe.ClearIcon(new Action<SqliteConnection>(rangeQuery.Execute));
            }
            catch (Exception ex)
            {
                Action<Exception> errorHandler = this.xf;
                errorHandler?.Invoke(ex);
            }
            start = rangeQuery.start;
            end = rangeQuery.end;
            return rangeQuery.found;
        }

        /// <summary>
        /// Finds the route row for the session at the given time and returns the matching entry
        /// from invoker.Routes, with its numeric id in routeId. routeId stays -1 and the result
        /// stays null when the flag is off or no row matches.
        /// </summary>
        public ActivityConverter UncheckPane(TreeNodeInvoker invoker, int sessionDbId, DateTime time, out int routeId)
        {
            RouteQuery routeQuery = new RouteQuery();
            routeQuery.owner = this;
            routeQuery.sessionDbId = sessionDbId;
            routeQuery.time = time;
            routeQuery.invoker = invoker;
            routeId = -1;
            if (!MemoryContext.useLegacySessionsFile)
            {
                return null;
            }
            routeQuery.routeId = -1;
            ActivityConverter result = this.xe.ClearIcon<ActivityConverter>(new Func<SqliteConnection, ActivityConverter>(routeQuery.Execute));
            routeId = routeQuery.routeId;
            return result;
        }

        /// <summary>
        /// Adds up two counts. SizeQuery first adds column 0 of one query and keeps column 1 as an
        /// id, then adds column 0 of a second query bound to that id. No flag check is made here,
        /// and the total starts at 0, so failed reads add nothing.
        /// </summary>
        public long QuoteBookmark(string sessionId, int sessionDbId)
        {
            SizeQuery sizeQuery = new SizeQuery();
            sizeQuery.sessionDbId = sessionDbId;
            sizeQuery.sessionId = sessionId;
            sizeQuery.total = 0L;
            this.xe.ClearIcon(new Action<SqliteConnection>(sizeQuery.Execute));
            return sizeQuery.total;
        }

        /// <summary>
        /// Order matters here. When the schema is newer than 17, UpgradeSchema throws before the
        /// OnError subscription and before any migration task starts, so ClearMenuItem's catch sees
        /// a refused file with nothing running. Each call adds another OnError handler to
        /// ActivityEventArgs.QuoteDrive.PublishGroup.
        /// </summary>
        public void IncreasePlugin(bool migrationEnabled)
        {
            this.UpgradeSchema();
            ActivityEventArgs.QuoteDrive.PublishGroup += new Action<Exception>(this.OnError);
            this.AllocateFile(migrationEnabled);
        }

        /// <summary>
        /// When the first file's timestamp is 0, that file entry is removed and cleaned. Files
        /// whose last timestamp is 0 are skipped by the split.
        /// </summary>
        public void UnregisterPlugin(string sessionId, bool migrate = false, bool fromNow = false)
        {
            // Builds a map from row id to (file name, last timestamp) for every file row of the
            // session. Rows without a timestamp row are left out, and a NULL timestamp is stored
            // as 0.
            SessionFilesQuery sessionFilesQuery = new SessionFilesQuery();
            sessionFilesQuery.owner = this;
            sessionFilesQuery.sessionId = sessionId;
            sessionFilesQuery.lastTimestamp = 0L;
            sessionFilesQuery.files = new Dictionary<int, ValueTuple<string, long>>();
            this.xe.ClearIcon(new Action<SqliteConnection>(sessionFilesQuery.Execute));
            // lastTimestamp holds only the last file's value, so the first file's own timestamp is
            // checked here.
            var firstFile = System.Linq.Enumerable.FirstOrDefault<KeyValuePair<int, (string, long)>>(sessionFilesQuery.files);
            // On an empty map FirstOrDefault yields a default pair with key 0 and a tuple whose
            // Item2 is 0. So this branch also runs then, calling AllocateMethod and
            // NavigateControl with id 0.
            if (firstFile.Value.Item2 == 0L)
            {
                // AllocateMethod receives the PublishGroup(19472) name with the row id, and
                // NavigateControl then runs the six cleaning commands for that row.
                this._masterStorage.AllocateMethod(ViewTree.PublishGroup(19472), firstFile.Key);
                this.NavigateControl(firstFile.Key);
            }
            using (Dictionary<int, (string, long)>.Enumerator enumerator = sessionFilesQuery.files.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<int, (string, long)> keyValuePair = enumerator.Current;
                    // Entries with a zero timestamp are skipped, which includes the first entry
                    // already handled above. Each other file is split on its own, resuming at the
                    // window of its own last timestamp.
                    if (keyValuePair.Value.Item2 != 0L)
                    {
                        SplitSession(sessionFilesQuery.sessionId, keyValuePair.Key, keyValuePair.Value.Item1, keyValuePair.Value.Item2, fromNow, migrate);
                    }
                }
            }
        }

        /// <summary>
        /// Runs one command made of PublishGroup(108320), the mode and PublishGroup(3678), and
        /// reads three integers from its first row. It throws only when the second integer is -1.
        /// If no row comes back, all three stay 0 and nothing is thrown.
        /// </summary>
        public void ResolveBitmap(string mode = "FULL")
        {
            CheckpointCommand checkpointCommand = new CheckpointCommand();
            checkpointCommand.mode = mode;
            checkpointCommand.firstValue = 0;
            checkpointCommand.secondValue = 0;
            checkpointCommand.thirdValue = 0;
            this.xe.SaveServer(new Action<SqliteConnection>(checkpointCommand.Execute));
            if (checkpointCommand.secondValue == -1)
            {
                throw new Exception(ViewTree.PublishGroup(19503));
            }
        }

        /// <summary>
        /// Starts the CleanupWatcher on the caller's token, not on cancellationSource, so Dispose
        /// does not stop it. StartNew returns an outer task that completes once RunAsync reaches
        /// its first await; the inner task is the polling loop itself.
        /// </summary>
        public void FindAssistant(CancellationToken token)
        {
            CleanupWatcher cleanupWatcher = new CleanupWatcher();
            cleanupWatcher.token = token;
            cleanupWatcher.owner = this;
            if (!MemoryContext.useLegacySessionsFile)
            {
                return;
            }
            Task<Task> task = Task.Factory.StartNew<Task>(new Func<Task>(cleanupWatcher.RunAsync), cleanupWatcher.token);
        }

        /// <summary>
        /// Formats the literal 17 into the PublishGroup(19554) text and runs it with no transaction
        /// of its own.
        /// </summary>
        private static void WriteSchemaVersion(SqliteConnection connection)
        {
            using (SqliteCommand sqliteCommand = connection.CreateCommand())
            {
                sqliteCommand.CommandText = string.Format(ViewTree.PublishGroup(19554), 17);
                sqliteCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds one command per definition from fixed pieces. With Table T and Columns a and b,
        /// the index name is T, a and b joined by the PublishGroup(3681) separator, and the column
        /// list is a and b joined by PublishGroup(304). The PublishGroup(19614) piece is added only
        /// for Unique definitions. Every command runs in one transaction; if one throws, the using
        /// block disposes the transaction uncommitted and the indexes created before it are rolled
        /// back.
        /// </summary>
        private static void CreateIndexes(SqliteConnection connection)
        {
            using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
            {
                using (SqliteCommand sqliteCommand = connection.CreateCommand())
                {
                    // extendedIndexes run before baseIndexes, which is the reverse of the order
                    // schema steps 11 and 12 use.
                    foreach (IndexDefinition index in MemoryContext.extendedIndexes)
                    {
                        string columns = string.Join(ViewTree.PublishGroup(3681), index.Columns);
                        string indexName = string.Concat(index.Table, ViewTree.PublishGroup(3681), columns);
                        string columnList = string.Join(ViewTree.PublishGroup(304), index.Columns);
                        sqliteCommand.CommandText = string.Concat(new string[]
                        {
                            ViewTree.PublishGroup(19599),
                            index.Unique ? ViewTree.PublishGroup(19614) : "",
                            ViewTree.PublishGroup(19627),
                            indexName,
                            ViewTree.PublishGroup(19670),
                            index.Table,
                            ViewTree.PublishGroup(3673),
                            columnList,
                            ViewTree.PublishGroup(3678)
                        });
                        sqliteCommand.ExecuteNonQuery();
                    }
                    foreach (IndexDefinition index in MemoryContext.baseIndexes)
                    {
                        string columns = string.Join(ViewTree.PublishGroup(3681), index.Columns);
                        string indexName = string.Concat(index.Table, ViewTree.PublishGroup(3681), columns);
                        string columnList = string.Join(ViewTree.PublishGroup(304), index.Columns);
                        sqliteCommand.CommandText = string.Concat(new string[]
                        {
                            ViewTree.PublishGroup(19599),
                            index.Unique ? ViewTree.PublishGroup(19614) : "",
                            ViewTree.PublishGroup(19627),
                            indexName,
                            ViewTree.PublishGroup(19670),
                            index.Table,
                            ViewTree.PublishGroup(3673),
                            columnList,
                            ViewTree.PublishGroup(3678)
                        });
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
                sqliteTransaction?.Commit();
            }
        }

        /// <summary>
        /// Formats each key with its joined list into the PublishGroup(19679) text, schemaTables
        /// first and settingsTables after, and runs all of them in one transaction. A failure in
        /// any command rolls back every table created before it in this call.
        /// </summary>
        private static void CreateTables(SqliteConnection connection)
        {
            using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
            {
                using (SqliteCommand sqliteCommand = connection.CreateCommand())
                {
                    foreach (KeyValuePair<string, string[]> keyValuePair in MemoryContext.schemaTables)
                    {
                        sqliteCommand.CommandText = string.Format(ViewTree.PublishGroup(19679), keyValuePair.Key, string.Join(ViewTree.PublishGroup(304), keyValuePair.Value));
                        sqliteCommand.ExecuteNonQuery();
                    }
                    foreach (KeyValuePair<string, string[]> keyValuePair2 in MemoryContext.settingsTables)
                    {
                        sqliteCommand.CommandText = string.Format(ViewTree.PublishGroup(19679), keyValuePair2.Key, string.Join(ViewTree.PublishGroup(304), keyValuePair2.Value));
                        sqliteCommand.ExecuteNonQuery();
                    }
                }
                sqliteTransaction?.Commit();
            }
        }

        /// <summary>
        /// Walks consecutive time windows for one session row. It starts at the window holding the
        /// last timestamp, or the current UTC time when fromNow is set. Each window is either
        /// skipped when it holds no rows, or has its target file prepared and registered with
        /// _masterStorage, gets data copied or linked, and, when migrate is set, has its rows
        /// moved. The window length comes from _storageManager.AttachReference: one year, month,
        /// week, day, hour or five minutes.
        /// </summary>
        private void SplitSession(string sessionId, int sessionDbId, string sourceName, long lastTimestamp, bool fromNow, bool migrate)
        {
            SplitState splitState = new SplitState();
            splitState.owner = this;
            splitState.sessionDbId = sessionDbId;
            splitState.fromNow = fromNow;
            DateTime lastTime = Utils.SelectionContextSymbolDictionary.DisableDatabase(lastTimestamp);
            // now is read once. The loop's stop tests compare against the moment the split began,
            // while the open-window test further down reads the clock again on each pass.
            DateTime now = DateTime.UtcNow;
            DateTimeRange dateTimeRange = this._storageManager.IncreasePane(lastTime);
            splitState.start = dateTimeRange.Start;
            splitState.end = dateTimeRange.End;
            // In fromNow mode the window holding the current UTC time replaces the one holding the
            // last timestamp, so the lastTimestamp argument has no further effect.
            if (splitState.fromNow)
            {
                dateTimeRange = this._storageManager.IncreasePane(DateTime.UtcNow);
                splitState.start = dateTimeRange.Start;
                splitState.end = dateTimeRange.End;
            }
            bool hasMore;
            do
            {
                // The ?? true makes a missing source count as cancelled, so the split returns at
                // once before touching any window.
                if (this.cancellationSource?.IsCancellationRequested ?? true)
                {
                    return;
                }
                // The countRows delegate is cached on splitState and reads start and end when it
                // runs, so each pass counts the current window. An empty window is skipped without
                // creating a file, except in fromNow mode, where the current window is always
                // written.
                if (this.xe.ClearIcon<int>(splitState.countRows ?? (splitState.countRows = new Func<SqliteConnection, int>(splitState.CountRows))) == 0 && !splitState.fromNow)
                {
                    // Each case moves start forward by one window and sets end to one millisecond
                    // before the following start, so windows never overlap. For example, with
                    // monthly windows and a start of 1 March 00:00, the new start is 1 April 00:00
                    // and the end is 30 April 23:59:59.999. AddMonths clamps to the end of the
                    // month, so a start of 31 January becomes 28 or 29 February, and later steps
                    // keep that day.
                    switch (this._storageManager.AttachReference())
                    {
                        case ToolboxList.ResourceInvoker.colorInstance:
                            splitState.start = splitState.start.AddYears(1); splitState.end = splitState.start.AddYears(1).AddMilliseconds(-1); break;
                        case ToolboxList.ResourceInvoker.nextAddress:
                            splitState.start = splitState.start.AddMonths(1); splitState.end = splitState.start.AddMonths(1).AddMilliseconds(-1); break;
                        case ToolboxList.ResourceInvoker.rootNode:
                            splitState.start = splitState.start.AddDays(7); splitState.end = splitState.start.AddDays(7).AddMilliseconds(-1); break;
                        case ToolboxList.ResourceInvoker.nameAvailable:
                            splitState.start = splitState.start.AddDays(1); splitState.end = splitState.start.AddDays(1).AddMilliseconds(-1); break;
                        case ToolboxList.ResourceInvoker.queryHandle:
                            splitState.start = splitState.start.AddHours(1); splitState.end = splitState.start.AddHours(1).AddMilliseconds(-1); break;
                        case ToolboxList.ResourceInvoker.versionHeader:
                            splitState.start = splitState.start.AddMinutes(5); splitState.end = splitState.start.AddMinutes(5).AddMilliseconds(-1); break;
                    }
                    // The split ends here when RegistryType.PublishGroup holds for the new start
                    // and the time captured at entry. The tail test at the end of the loop is not
                    // reached on this path.
                    if (RegistryType.PublishGroup(splitState.start, now))
                    {
                        return;
                    }
                }
                else
                {
                    // The target path is derived from the source file name, the session id and the
                    // window start.
                    string fileName = this._storageManager.ProcessView(sourceName, sessionId, splitState.start, false);
                    dateTimeRange = new DateTimeRange(splitState.start, splitState.end);
                    // When the window holds the current UTC time, the file is asked for again
                    // with the last flag set and the window is cut at the current UTC time,
                    // because that partition is still open.
                    if (!splitState.fromNow && dateTimeRange.Contains(DateTime.UtcNow))
                    {
                        fileName = this._storageManager.ProcessView(sourceName, sessionId, splitState.start, true);
                        splitState.end = DateTime.UtcNow;
                    }
                    // Checked before the target is touched. It is passed to the target's
                    // DirectoryType and later decides whether CopySessionData runs.
                    bool isNewFile = !System.IO.File.Exists(fileName);
                    // The target is named by its file name and the name of its parent folder, with
                    // DirectoryEventArgs.colorInstance, whereas xe was built with
                    // DirectoryEventArgs.nextAddress.
                    DirectoryType targetDirectory = new DirectoryType(System.IO.Path.GetFileName(fileName), new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(fileName)).Name, isNewFile, DirectoryEventArgs.colorInstance);
                    // A second DirectoryType carries the row id, session id, file name and folder
                    // name used to register the window with _masterStorage; the target itself is
                    // reached through targetDirectory.
                    DirectoryType directoryType = new DirectoryType
                    {
                        SessionDbID = splitState.sessionDbId,
                        SessionID = sessionId,
                        FileName = System.IO.Path.GetFileName(fileName),
                        AllocateFile = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(fileName)).Name,
                    };
                    using (DirectoryType.PathLoader pathLoader = directoryType.UnregisterPlugin())
                    {
                        // The loader's AllocateFile receives the window end and NavigateControl
                        // the window start. The same two properties are compared on the previous
                        // directory further down.
                        pathLoader.AllocateFile = splitState.end;
                        pathLoader.NavigateControl = splitState.start;
                    }
                    List<DirectoryType> list = new List<DirectoryType>
                    {
                        directoryType
                    };
                    ToolboxList storage = this._masterStorage;
                    PartitionType mergeType = new PartitionType
                    {
                        xs = sessionId,
                        xr = splitState.sessionDbId,
                        colorInstance = list
                    };
                    // The window's directory is registered for the session before any data is
                    // written to the target file.
                    storage.FreeSelection(mergeType, true);
                    // LinkMasterFile runs on the target's connection for every written window,
                    // whether the file is new or not. The delegate is cached in a static Handlers
                    // field, so it is built once per process.
                    targetDirectory.SaveServer(MemoryContext.Handlers.linkMasterFile ?? (MemoryContext.Handlers.linkMasterFile = new Action<SqliteConnection>(MemoryContext.Handlers.Instance.LinkMasterFile)));
                    // Both operands are plain bools, so | gives the same result as ||. Session
                    // data is copied into new files, and always in fromNow mode.
                    if (isNewFile | splitState.fromNow)
                    {
                        targetDirectory.SaveServer(splitState.copyData ?? (splitState.copyData = new Action<SqliteConnection>(splitState.CopySessionData)));
                    }
                    // Only fromNow mode runs the PublishGroup(24889) statement here.
                    // RunCleanupAfterMove runs the same text after a move.
                    if (splitState.fromNow)
                    {
                        targetDirectory.SaveServer(MemoryContext.Handlers.runCleanupStatement ?? (MemoryContext.Handlers.runCleanupStatement = new Action<SqliteConnection>(MemoryContext.Handlers.Instance.RunCleanupStatement)));
                    }
                    // Without migrate the loop ends after the first written window. PublishGroup
                    // and the default UnregisterPlugin call therefore handle one window per file.
                    if (!migrate)
                    {
                        break;
                    }
                    // MoveSessionData returns false when cancellation interrupts it before the row
                    // phase is done. The split then stops without advancing, and later windows are
                    // left for another run.
                    if (!this.MoveSessionData(targetDirectory, splitState.start, splitState.end, splitState.sessionDbId))
                    {
                        break;
                    }
                    // Takes the first of the session's directories whose FindXmlFile flag is set,
                    // through the cached IsMergeable delegate.
                    DirectoryType previousDirectory = this._masterStorage.ProcessView(sessionId).Where(MemoryContext.Handlers.isMergeable ?? (MemoryContext.Handlers.isMergeable = new Func<DirectoryType, bool>(MemoryContext.Handlers.Instance.IsMergeable))).FirstOrDefault<DirectoryType>();
                    if (previousDirectory != null)
                    {
                        // RunMigration and the cleanup watcher lock the same DatabaseCache object,
                        // so this block never overlaps their SearchBookmark calls.
                        lock (this._masterStorage.DatabaseCache)
                        {
                            this._masterStorage.DatabaseCache.IncreasePlugin(sessionId);
                            bool keep = true;
                            using (DirectoryType.PathLoader pathLoader2 = previousDirectory.UnregisterPlugin())
                            {
                                // The previous directory now begins one millisecond after this
                                // window's end, which is the next window's start. For example, an
                                // end of 30 April 23:59:59.999 becomes a start of 1 May
                                // 00:00:00.000.
                                pathLoader2.NavigateControl = splitState.end.AddMilliseconds(1.0);
                                // When PaneProvider.PublishGroup holds for the new start and the
                                // stored end, the directory is dropped through AllocateMethod
                                // instead of being registered again.
                                if (PaneProvider.PublishGroup(pathLoader2.NavigateControl, pathLoader2.AllocateFile))
                                {
                                    keep = false;
                                    this._masterStorage.AllocateMethod(previousDirectory.FileName, splitState.sessionDbId);
                                }
                            }
                            // keep stays true unless the directory was just dropped, and only then
                            // is the adjusted directory registered again with FreeSelection.
                            if (keep)
                            {
                                PartitionType mergeType2 = new PartitionType
                                {
                                    xs = sessionId,
                                    xr = splitState.sessionDbId,
                                    colorInstance = new List<DirectoryType>
                                    {
                                        previousDirectory
                                    }
                                };
                                this._masterStorage.FreeSelection(mergeType2, true);
                            }
                        }
                    }
                    // Same advance as in the skip branch, so written and skipped windows step
                    // forward alike.
                    switch (this._storageManager.AttachReference())
                    {
                        case ToolboxList.ResourceInvoker.colorInstance:
                            splitState.start = splitState.start.AddYears(1); splitState.end = splitState.start.AddYears(1).AddMilliseconds(-1); break;
                        case ToolboxList.ResourceInvoker.nextAddress:
                            splitState.start = splitState.start.AddMonths(1); splitState.end = splitState.start.AddMonths(1).AddMilliseconds(-1); break;
                        case ToolboxList.ResourceInvoker.rootNode:
                            splitState.start = splitState.start.AddDays(7); splitState.end = splitState.start.AddDays(7).AddMilliseconds(-1); break;
                        case ToolboxList.ResourceInvoker.nameAvailable:
                            splitState.start = splitState.start.AddDays(1); splitState.end = splitState.start.AddDays(1).AddMilliseconds(-1); break;
                        case ToolboxList.ResourceInvoker.queryHandle:
                            splitState.start = splitState.start.AddHours(1); splitState.end = splitState.start.AddHours(1).AddMilliseconds(-1); break;
                        case ToolboxList.ResourceInvoker.versionHeader:
                            splitState.start = splitState.start.AddMinutes(5); splitState.end = splitState.start.AddMinutes(5).AddMilliseconds(-1); break;
                    }
                    // ResetActivator runs on the source connection after each written window,
                    // before the loop test.
                    this.xe.SaveServer(MemoryContext.Handlers.resetActivator ?? (MemoryContext.Handlers.resetActivator = new Action<SqliteConnection>(MemoryContext.Handlers.Instance.ResetActivator)));
                }
                // The loop goes on while RegistryType.PublishGroup holds for the time captured at
                // entry and the new start, so windows after that moment are not walked in this
                // call.
                hasMore = RegistryType.PublishGroup(now, splitState.start);
            }
            while (hasMore);
        }

        /// <summary>
        /// Moves one window of one session from the source to the target in two phases. First come
        /// batches of ids and a value list, then batches of row ids. Each batch is written to the
        /// target and then deleted from the source. Returns true only when the row phase found no
        /// more ids or a copy affected no rows. Cancellation leaves it false. The target's cleanup
        /// statement runs after both phases, also after a cancel.
        /// </summary>
        private bool MoveSessionData(DirectoryType target, DateTime start, DateTime end, int sessionDbId)
        {
            MoveState moveState = new MoveState();
            moveState.target = target;
            moveState.start = start;
            moveState.end = end;
            moveState.sessionDbId = sessionDbId;
            moveState.owner = this;
            // Prepare runs on the target before any batch, in its own transaction, binding the
            // window and row id into SolutionManager and PartitionTree.
            moveState.target.SaveServer(new Action<SqliteConnection>(moveState.Prepare));
            // done is the only field the loops read. affected is written by the inserts and the
            // copy, and Copy turns an affected count of 0 or less into done.
            moveState.done = false;
            moveState.affected = -1;
            moveState.deleted = -1;
            // Object phase. Each pass loads a batch from the source for the window and ends when
            // the batch has neither ids nor values. Deleting each batch from the source is what
            // lets the next Load return the following rows.
            while (!this.cancellationSource.IsCancellationRequested)
            {
                ObjectBatch objectBatch = new ObjectBatch();
                objectBatch.state = moveState;
                objectBatch.ids = new List<int>();
                objectBatch.values = new StringBuilder();
                this.xe.ClearIcon(new Action<SqliteConnection>(objectBatch.Load));
                if (objectBatch.ids.Count <= 0 && objectBatch.values.Length <= 0)
                {
                    break;
                }
                // Values and ids go to the target in separate transactions, and either one may be
                // empty in a given batch.
                if (objectBatch.values.Length > 0)
                {
                    objectBatch.state.target.SaveServer(new Action<SqliteConnection>(objectBatch.InsertValues));
                }
                if (objectBatch.ids.Any<int>())
                {
                    objectBatch.state.target.SaveServer(new Action<SqliteConnection>(objectBatch.InsertIds));
                }
                // The source delete runs only after both writes returned. If a write throws, the
                // exception leaves this method and the rows stay in the source.
                this.xe.SaveServer(new Action<SqliteConnection>(objectBatch.DeleteMoved));
            }
            // Row phase. Ids in the window are loaded, copied to the target, then deleted from the
            // source, until a load returns none or a copy affects nothing.
            while (!moveState.done && !this.cancellationSource.IsCancellationRequested)
            {
                RowBatch rowBatch = new RowBatch();
                rowBatch.state = moveState;
                rowBatch.ids = new List<int>();
                this.xe.ClearIcon(new Action<SqliteConnection>(rowBatch.Load));
                if (!rowBatch.ids.Any<int>())
                {
                    moveState.done = true;
                    break;
                }
                rowBatch.state.target.SaveServer(new Action<SqliteConnection>(rowBatch.Copy));
                this.xe.SaveServer(new Action<SqliteConnection>(rowBatch.Delete));
            }
            // The cleanup statement runs on the target after both phases, whether they ended by
            // completion or by cancellation.
            moveState.target.SaveServer(MemoryContext.Handlers.runCleanupAfterMove ?? (MemoryContext.Handlers.runCleanupAfterMove = new Action<SqliteConnection>(MemoryContext.Handlers.Instance.RunCleanupAfterMove)));
            return moveState.done;
        }

        /// <summary>
        /// Background loop on the migration task. It loads the id-to-session map when the map is
        /// empty, waits one minute, then processes each session. It returns on cancellation, when
        /// the flag is off at entry, or once the file has been finished and CloseComponent has
        /// fired.
        /// </summary>
        private void RunMigration()
        {
            SessionQueue sessionQueue = new SessionQueue();
            sessionQueue.owner = this;
            if (!MemoryContext.useLegacySessionsFile)
            {
                return;
            }
            Utils.TemplateStackSymbolDictionary.PublishGroup(ViewTree.PublishGroup(19752));
            this.migrationStarted?.Invoke();
            // Nothing signals this local event, so WaitOne below always serves as a fixed
            // three-second pause between sessions.
            AutoResetEvent autoResetEvent = new AutoResetEvent(false);
            sessionQueue.sessions = new ConcurrentDictionary<int, string>();
            // The schema is upgraded again on this thread before the first load. Its catch can
            // dispose the context and clear the flag.
            this.UpgradeSchema();
            while (true)
            {
                // The map is reloaded only once it has been emptied. Sessions still in it are
                // revisited each round from the same entries.
                if (!sessionQueue.sessions.Any<KeyValuePair<int, string>>())
                {
                    this.xe.ClearIcon(new Action<SqliteConnection>(sessionQueue.Load));
                }
                // Sixty one-second sleeps give a one-minute pause that still reacts to
                // cancellation within about a second.
                for (int i = 0; i < 60; i++)
                {
                    if (this.cancellationSource?.IsCancellationRequested ?? true)
                    {
                        return;
                    }
                    Thread.Sleep(1000);
                }
                // The map is a ConcurrentDictionary, so removing entries with TryRemove during
                // this foreach does not throw an enumeration error.
                foreach (KeyValuePair<int, string> keyValuePair in sessionQueue.sessions)
                {
                    if (this.cancellationSource?.IsCancellationRequested ?? true)
                    {
                        return;
                    }
                    try
                    {
                        SessionCounts sessionCounts = new SessionCounts();
                        sessionCounts.queue = sessionQueue;
                        string sessionId = keyValuePair.Value;
                        sessionCounts.sessionDbId = keyValuePair.Key;
                        sessionCounts.bookmarkCount = 0;
                        sessionCounts.contextCount = 0;
                        this.xe.ClearIcon(new Action<SqliteConnection>(sessionCounts.Execute));
                        // ToggleStream and ProcessView are asked about the session id, while the
                        // counts above use the row id.
                        bool isFinished = this._masterStorage.ToggleStream(sessionId);
                        IEnumerable<DirectoryType> directories = this._masterStorage.ProcessView(sessionId);
                        // A session counts as finished only when both counts are 0 and
                        // ToggleStream returned true. Any other session is split again using the
                        // migrationEnabled flag.
                        if (sessionCounts.bookmarkCount == 0 && sessionCounts.contextCount == 0 && isFinished)
                        {
                            if (directories != null)
                            {
                                // AllocateMethod receives the PublishGroup(19849) text with the
                                // row id whenever the storage returned a non-null directory list
                                // for the session.
                                this._masterStorage.AllocateMethod(ViewTree.PublishGroup(19849), sessionCounts.sessionDbId);
                            }
                            string removed;
                            // The entry leaves the map before DeleteEditor runs, so a session is
                            // not revisited even when DeleteEditor returns false and the loop
                            // continues with the next one.
                            sessionCounts.queue.sessions.TryRemove(keyValuePair.Key, out removed);
                            if (this._masterStorage.DeleteEditor(sessionId))
                            {
                                // The loader is taken in both cases, but DisableDatabase(false),
                                // the cache call, the file processing and the flag reset run only
                                // when the PublishGroup(19472) file exists in
                                // StoreScope.nameAvailable.
                                using (DirectoryType.PathLoader pathLoader = this.xe.UnregisterPlugin())
                                {
                                    if (File.Exists(Path.Combine(StoreScope.nameAvailable, ViewTree.PublishGroup(19472))))
                                    {
                                        pathLoader.DisableDatabase(false);
                                        object databaseCache = this._masterStorage.DatabaseCache;
                                        lock (databaseCache)
                                        {
                                            this._masterStorage.DatabaseCache.SearchBookmark();
                                        }
                                        // Directory.GetFiles uses PublishGroup(19849) as its
                                        // search pattern, and each matching file goes through the
                                        // cached ProcessFileAfterClose delegate to
                                        // ControlInvoker.AllocateFile.
                                        Utils.DirectoryManagerSymbolDictionary.QuoteDrive<string>(Directory.GetFiles(StoreScope.nameAvailable, ViewTree.PublishGroup(19849)), MemoryContext.Handlers.processAfterClose ?? (MemoryContext.Handlers.processAfterClose = new Action<string>(MemoryContext.Handlers.Instance.ProcessFileAfterClose)));
                                        MemoryContext.useLegacySessionsFile = false;
                                    }
                                }
                                // Once DeleteEditor has returned true, CloseComponent fires and
                                // the loop ends, even if the marker file was missing and the flag
                                // is still set.
                                this.closed?.Invoke();
                                return;
                            }
                            continue;
                        }
                        else
                        {
                            // Split with fromNow false, so each file of the session resumes at the
                            // window of its own last timestamp.
                            this.UnregisterPlugin(sessionId, this.migrationEnabled, false);
                            if (this.cancellationSource?.IsCancellationRequested ?? true)
                            {
                                return;
                            }
                            autoResetEvent.WaitOne(TimeSpan.FromMilliseconds(3000.0));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only a SqliteException wrapped as InnerException is handled as a
                        // database error. Any other exception, including a SqliteException thrown
                        // directly, goes to xf. Codes missing from
                        // StoreScope.SqliteExceptionCodeWhiteList make the context dispose itself
                        // and hand the file name to ClearGroup. Whitelisted codes are ignored and
                        // the loop moves on.
                        SqliteException sqliteException;
                        if ((sqliteException = (ex.InnerException as SqliteException)) != null)
                        {
                            if (!StoreScope.SqliteExceptionCodeWhiteList.ContainsKey(sqliteException.SqliteErrorCode))
                            {
                                // The name is read before Dispose because Dispose sets xe to null.
                                string fileName = this.xe.UncheckPane;
                                this.Dispose();
                                this._storageManager.ClearGroup(fileName);
                            }
                        }
                        else
                        {
                            this.xf?.Invoke(ex);
                        }
                    }
                }
                // An empty map at the end of a round means every session was removed. The source
                // is then closed, matching files are processed, the flag is cleared and
                // CloseComponent fires. If any of this throws, continue goes back to the top of
                // while(true), which reloads the map and waits another minute.
                if (!sessionQueue.sessions.Any<KeyValuePair<int, string>>())
                {
                    try
                    {
                        object databaseCache = this._masterStorage.DatabaseCache;
                        lock (databaseCache)
                        {
                            this._masterStorage.DatabaseCache.SearchBookmark();
                        }
                        using (DirectoryType.PathLoader pathLoader2 = this.xe.UnregisterPlugin())
                        {
                            pathLoader2.DisableDatabase(false);
                            Utils.DirectoryManagerSymbolDictionary.QuoteDrive<string>(Directory.GetFiles(StoreScope.nameAvailable, ViewTree.PublishGroup(19849)), MemoryContext.Handlers.processAfterIdle ?? (MemoryContext.Handlers.processAfterIdle = new Action<string>(MemoryContext.Handlers.Instance.ProcessFileAfterIdle)));
                            MemoryContext.useLegacySessionsFile = false;
                        }
                        Action action = this.closed;
                        action?.Invoke();
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    return;
                }
                if (this.cancellationSource?.IsCancellationRequested ?? true)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Runs SchemaUpgrade on the source connection. When the file started below version 17, it
        /// then calls ResolveBitmap with the PublishGroup(19882) mode.
        /// </summary>
        private void UpgradeSchema()
        {
            if (!MemoryContext.useLegacySessionsFile)
            {
                return;
            }
            try
            {
                SchemaUpgrade schemaUpgrade = new SchemaUpgrade();
                schemaUpgrade.owner = this;
                schemaUpgrade.needsCheckpoint = false;
                this.xe.SaveServer(new Action<SqliteConnection>(schemaUpgrade.Execute));
                if (schemaUpgrade.needsCheckpoint)
                {
                    this.ResolveBitmap(ViewTree.PublishGroup(19882));
                }
            }
            catch (Exception ex)
            {
                SqliteException sqliteException;
                if ((sqliteException = (ex.InnerException as SqliteException)) != null)
                {
                    // Note that this test is the reverse of the one in RunMigration: here only
                    // whitelisted codes lead to dispose and ClearGroup, and all other errors are
                    // dropped silently, except the refusal of a newer schema.
                    if (StoreScope.SqliteExceptionCodeWhiteList.ContainsKey(sqliteException.SqliteErrorCode))
                    {
                        // The name is read before Dispose sets xe to null.
                        string fileName = this.xe.UncheckPane;
                        MemoryContext.useLegacySessionsFile = false;
                        this.Dispose();
                        this._storageManager.ClearGroup(fileName);
                    }
                }
                else if (ex is DialogDesigner)
                {
                    // DialogDesigner is the one error passed on, so ClearMenuItem can report a
                    // schema newer than 17 and return null.
                    throw;
                }
            }
        }

        /// <summary>
        /// Receives errors raised through ActivityEventArgs.QuoteDrive.PublishGroup and forwards
        /// them to xf; they are dropped while xf is null.
        /// </summary>
        private void OnError(Exception exception)
        {
            Action<Exception> errorHandler = this.xf;
            errorHandler?.Invoke(exception);
        }

        /// <summary>
        /// Table name, uniqueness and an ordered column list. Columns has no setter, so columns are
        /// added to the list it returns, and their order is the order they take in the index name
        /// and the column list.
        /// </summary>
        private class IndexDefinition
        {
            private string table;
            private bool unique;
            private readonly List<string> columns = new List<string>();

            public List<string> Columns
            {
                get
                {
                    return this.columns;
                }
            }

            public string Table
            {
                get
                {
                    return this.table;
                }

                set
                {
                    this.table = value;
                }
            }

            public bool Unique
            {
                get
                {
                    return this.unique;
                }

                set
                {
                    this.unique = value;
                }
            }
        }

        /// <summary>
        /// Reads every row that matches the session id. When several match, the last row read wins;
        /// when none match, the defaults set by PublishGroup remain.
        /// </summary>
        private sealed class SessionLookup
        {
            public MemoryContext owner;
            public string sessionId;
            public int sessionDbId;
            public string fileName;

            internal void Read(SqliteConnection connection)
            {
                TextFileSerializer textFileSerializer = this.owner.xe.ResolveBitmap<TextFileSerializer>(true);
                textFileSerializer.SessionID.Value = this.sessionId;
                using (ConditionInvoker conditionInvoker = textFileSerializer.DisableDatabase())
                {
                    while (conditionInvoker.Read())
                    {
                        this.sessionDbId = conditionInvoker.GetInt32(0);
                        // Convert.ToString turns a NULL file name into an empty string instead of
                        // throwing.
                        this.fileName = Convert.ToString(conditionInvoker.GetValue(1));
                    }
                }
            }
        }

        /// <summary>
        /// Returns column 0 of the first row for the session id, or -1 when no row matches. Only
        /// the first row is read.
        /// </summary>
        private sealed class SessionIdQuery
        {
            public string sessionId;

            internal int Execute(SqliteConnection connection)
            {

                using (SqliteCommand sqliteCommand = connection.CreateCommand())
                {
                    sqliteCommand.CommandText = ViewTree.PublishGroup(104512);
                    sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(16559), this.sessionId);
                    using (SqliteDataReader sqliteDataReader = sqliteCommand.ExecuteReader())
                    {
                        if (sqliteDataReader.Read())
                        {
                            return sqliteDataReader.GetInt32(0);
                        }
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Six commands, each formatted with the row id, run in one transaction. Each sits in its
        /// own empty catch, so a failing command does not stop the rest and the transaction is
        /// still committed. The id is an int, so formatting it adds only digits and a sign to the
        /// command text.
        /// </summary>
        private sealed class SessionDataCleaner
        {
            public int sessionDbId;

            internal void Execute(SqliteConnection connection)
            {

                using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                {
                    using (SqliteCommand sqliteCommand = connection.CreateCommand())
                    {
                        try
                        {
                            sqliteCommand.CommandText = string.Format(ViewTree.PublishGroup(104617), this.sessionDbId);
                            sqliteCommand.ExecuteNonQuery();
                        }
                        catch
                        {
                        }
                        try
                        {
                            sqliteCommand.CommandText = string.Format(ViewTree.PublishGroup(104883), this.sessionDbId);
                            sqliteCommand.ExecuteNonQuery();
                        }
                        catch
                        {
                        }
                        try
                        {
                            sqliteCommand.CommandText = string.Format(ViewTree.PublishGroup(104960), this.sessionDbId);
                            sqliteCommand.ExecuteNonQuery();
                        }
                        catch
                        {
                        }
                        try
                        {
                            sqliteCommand.CommandText = string.Format(ViewTree.PublishGroup(105035), this.sessionDbId);
                            sqliteCommand.ExecuteNonQuery();
                        }
                        catch
                        {
                        }
                        try
                        {
                            sqliteCommand.CommandText = string.Format(ViewTree.PublishGroup(105120), this.sessionDbId);
                            sqliteCommand.ExecuteNonQuery();
                        }
                        catch
                        {
                        }
                        try
                        {
                            sqliteCommand.CommandText = string.Format(ViewTree.PublishGroup(105304), this.sessionDbId);
                            sqliteCommand.ExecuteNonQuery();
                        }
                        catch
                        {
                        }
                    }
                    sqliteTransaction?.Commit();
                }
            }
        }

        /// <summary>
        /// Runs two commands in turn, each bound to the session id under PublishGroup(16559).
        /// Neither is wrapped in an explicit transaction, so the first can already have taken
        /// effect when the second throws.
        /// </summary>
        private sealed class SessionDeleter
        {
            public string sessionId;

            internal void Execute(SqliteConnection connection)
            {
                SqliteCommand sqliteCommand = connection.CreateCommand();

                try
                {
                    sqliteCommand.CommandText = ViewTree.PublishGroup(105375);
                    sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(16559), this.sessionId);
                    sqliteCommand.ExecuteNonQuery();
                    // The parameter is removed and then added again, so the second command starts
                    // from a fresh parameter set with one session id.
                    sqliteCommand.Parameters.Clear();
                    sqliteCommand.CommandText = ViewTree.PublishGroup(105486);
                    sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(16559), this.sessionId);
                    sqliteCommand.ExecuteNonQuery();
                    sqliteCommand.Parameters.Clear();
                }
                finally
                {
                    if (sqliteCommand != null)
                    {
                        sqliteCommand.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Body of the migration task. It copies the enabled flag to the owner and runs
        /// RunMigration. OperationCanceledException is caught so a cancelled run ends the task
        /// normally; other exceptions fault the task.
        /// </summary>
        private sealed class MigrationStarter
        {
            public MemoryContext owner;
            public bool enabled;

            internal void Run()
            {
                try
                {
                    this.owner.migrationEnabled = this.enabled;
                    this.owner.RunMigration();
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private sealed class TimestampQuery
        {
            public string query;
            public int sessionDbId;
            public DateTime result;

            internal void Execute(SqliteConnection connection)
            {
                using (SqliteCommand sqliteCommand = connection.CreateCommand())
                {
                    sqliteCommand.CommandText = this.query;
                    sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(17115), this.sessionDbId);
                    using (SqliteDataReader sqliteDataReader = sqliteCommand.ExecuteReader())
                    {
                        if (sqliteDataReader.Read())
                        {
                            object value = sqliteDataReader.GetValue(0);
                            // (long)value unboxes, so the column must come back as a 64-bit
                            // integer. Any other stored type throws InvalidCastException, which
                            // FindXmlFile passes to xf, leaving DateTime.MinValue.
                            this.result = ((value != System.DBNull.Value) ? Utils.SelectionContextSymbolDictionary.DisableDatabase((long)value) : DateTime.UtcNow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads two longs from one row for the id and converts each to a DateTime; found is set
        /// only when both are non-NULL.
        /// </summary>
        private sealed class RangeQuery
        {
            public long id;
            public DateTime start;
            public DateTime end;
            public bool found;

            internal void Execute(SqliteConnection connection)
            {

                using (SqliteCommand sqliteCommand = connection.CreateCommand())
                {
                    sqliteCommand.CommandText = ViewTree.PublishGroup(105609);
                    sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(17115), this.id);
                    using (SqliteDataReader sqliteDataReader = sqliteCommand.ExecuteReader())
                    {
                        if (sqliteDataReader.Read() && !sqliteDataReader.IsDBNull(0) && !sqliteDataReader.IsDBNull(1))
                        {
                            this.start = Utils.SelectionContextSymbolDictionary.DisableDatabase((long)sqliteDataReader.GetValue(0));
                            this.end = Utils.SelectionContextSymbolDictionary.DisableDatabase((long)sqliteDataReader.GetValue(1));
                            this.found = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binds the row id and the converted time into AspectLoader. A null from CloseComponent
        /// means no match and leaves routeId at -1. Otherwise the value becomes routeId and is
        /// looked up in invoker.Routes.
        /// </summary>
        private sealed class RouteQuery
        {
            public MemoryContext owner;
            public int sessionDbId;
            public DateTime time;
            public int routeId;
            public TreeNodeInvoker invoker;

            internal ActivityConverter Execute(SqliteConnection connection)
            {
                AspectLoader aspectLoader = this.owner.xe.ResolveBitmap<AspectLoader>(true);
                aspectLoader.SessionParam.Value = this.sessionDbId;
                aspectLoader.Timestamp.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(this.time);
                object obj = aspectLoader.CloseComponent();
                if (obj == null)
                {
                    return null;
                }
                this.routeId = Convert.ToInt32(obj);
                return this.invoker.Routes.UnregisterPlugin(this.routeId);
            }
        }

        private sealed class SizeQuery
        {
            public int sessionDbId;
            public string sessionId;
            public long total;

            internal void Execute(SqliteConnection connection)
            {
                using (SqliteCommand sqliteCommand = connection.CreateCommand())
                {
                    sqliteCommand.CommandText = ViewTree.PublishGroup(106061);
                    sqliteCommand.Parameters.Clear();
                    sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(107205), this.sessionDbId);
                    sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(107232), this.sessionId);
                    // lastId stays 0 when the first query returns no row or a NULL in either
                    // column, so the second query then runs with 0.
                    long lastId = 0L;
                    using (SqliteDataReader sqliteDataReader = sqliteCommand.ExecuteReader())
                    {
                        if (sqliteDataReader.Read() && !sqliteDataReader.IsDBNull(0) && !sqliteDataReader.IsDBNull(1))
                        {
                            this.total += sqliteDataReader.GetInt64(0);
                            lastId = sqliteDataReader.GetInt64(1);
                        }
                        sqliteDataReader.Close();
                    }
                    sqliteCommand.CommandText = ViewTree.PublishGroup(107255);
                    sqliteCommand.Parameters.Clear();
                    sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(107205), this.sessionDbId);
                    sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(108279), lastId);
                    using (SqliteDataReader sqliteDataReader2 = sqliteCommand.ExecuteReader())
                    {
                        if (sqliteDataReader2.Read())
                        {
                            this.total += sqliteDataReader2.GetInt64(0);
                        }
                        sqliteDataReader2.Close();
                    }
                    // The connection is detached from the command before the using block disposes
                    // it.
                    sqliteCommand.Connection = null;
                }
            }
        }

        /// <summary>
        /// For each file row of the session, a second prepared query reads that file's last
        /// timestamp while the outer reader is still open on the same connection.
        /// </summary>
        private sealed class SessionFilesQuery
        {
            public MemoryContext owner;
            public string sessionId;
            public long lastTimestamp;
            public Dictionary<int, (string, long)> files;

            internal void Execute(SqliteConnection connection)
            {
                EditorContext editorContext = this.owner.xe.ResolveBitmap<EditorContext>(true);
                TextFileSerializer textFileSerializer = this.owner.xe.ResolveBitmap<TextFileSerializer>(true);
                textFileSerializer.SessionID.Value = this.sessionId;
                using (ConditionInvoker fileReader = textFileSerializer.DisableDatabase())
                {
                    while (fileReader.Read())
                    {
                        int sessionDbId = fileReader.GetInt32(0);
                        string fileName = Convert.ToString(fileReader.GetValue(1));
                        editorContext.SessionDbID.Value = sessionDbId;
                        using (ConditionInvoker timestampReader = editorContext.DisableDatabase())
                        {
                            if (timestampReader.Read())
                            {
                                object value = timestampReader.GetValue(0);
                                this.lastTimestamp = ((value == System.DBNull.Value) ? 0L : ((long)value));
                                // Dictionary.Add throws ArgumentException if the same row id is
                                // read twice, and the whole lookup fails with it.
                                this.files.Add(sessionDbId, (fileName, this.lastTimestamp));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the mode and the three integers read back; ResolveBitmap examines only
        /// secondValue.
        /// </summary>
        private sealed class CheckpointCommand
        {
            public string mode;
            public int firstValue;
            public int secondValue;
            public int thirdValue;

            internal void Execute(SqliteConnection connection)
            {
                using (SqliteCommand sqliteCommand = connection.CreateCommand())
                {
                    // Only letters and digits remain, so the mode cannot bring any other
                    // characters into the command text, and null becomes an empty mode. For
                    // example, "FULL;" becomes "FULL".
                    string safeMode = new string((this.mode ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
                    sqliteCommand.CommandText = string.Concat(ViewTree.PublishGroup(108320), safeMode, ViewTree.PublishGroup(3678));
                    using (SqliteDataReader sqliteDataReader = sqliteCommand.ExecuteReader())
                    {
                        if (sqliteDataReader.Read())
                        {
                            this.firstValue = sqliteDataReader.GetInt32(0);
                            this.secondValue = sqliteDataReader.GetInt32(1);
                            this.thirdValue = sqliteDataReader.GetInt32(2);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Polls once a minute until its token is cancelled. While the PublishGroup(19472) file
        /// exists in StoreScope.nameAvailable, PendingCheck runs the IconSerializer query. When it
        /// returns no row, the source is closed, matching files are processed, the flag is cleared
        /// and CloseComponent fires, which ends the loop.
        /// </summary>
        private sealed class CleanupWatcher
        {
            public CancellationToken token;
            public MemoryContext owner;

            internal async Task RunAsync()
            {
                while (!this.token.IsCancellationRequested)
                {
                    try
                    {
                        if (File.Exists(Path.Combine(StoreScope.nameAvailable, ViewTree.PublishGroup(19472))))
                        {
                            PendingCheck pendingCheck = new PendingCheck();
                            pendingCheck.watcher = this;
                            pendingCheck.isEmpty = false;
                            this.owner.xe.ClearIcon(new Action<SqliteConnection>(pendingCheck.Execute));
                            if (pendingCheck.isEmpty)
                            {
                                try
                                {
                                    // DatabaseCache is checked for null only here; RunMigration
                                    // and SplitSession lock it without that check.
                                    if (this.owner._masterStorage.DatabaseCache != null)
                                    {
                                        lock (this.owner._masterStorage.DatabaseCache)
                                        {
                                            this.owner._masterStorage.DatabaseCache.SearchBookmark();
                                        }
                                    }
                                    using (DirectoryType.PathLoader pathLoader = this.owner.xe.UnregisterPlugin())
                                    {
                                        pathLoader.DisableDatabase(false);
                                        MemoryContext.useLegacySessionsFile = false;
                                        Utils.DirectoryManagerSymbolDictionary.QuoteDrive<string>(Directory.GetFiles(StoreScope.nameAvailable, ViewTree.PublishGroup(19849)), MemoryContext.Handlers.processAfterCleanup ?? (MemoryContext.Handlers.processAfterCleanup = new Action<string>(MemoryContext.Handlers.Instance.ProcessFileAfterCleanup)));
                                    }
                                    // The watcher returns after CloseComponent fires. A failure
                                    // inside this block goes to xf, and the loop waits and checks
                                    // again.
                                    this.owner.closed?.Invoke();
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    this.owner.xf?.Invoke(ex);
                                }
                            }
                        }
                        try
                        {
                            // Task.Delay throws when the token is cancelled during the wait, and
                            // the catch turns that into a normal end of the loop.
                            await Task.Delay(60000, this.token);
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // As in UpgradeSchema, only whitelisted inner SqliteException codes
                        // dispose the context and clear the file. Other inner SQLite errors are
                        // ignored, other exceptions go to xf, and in every case the watcher waits
                        // a minute and tries again.
                        SqliteException sqliteException;
                        if ((sqliteException = (ex.InnerException as SqliteException)) != null)
                        {
                            if (StoreScope.SqliteExceptionCodeWhiteList.ContainsKey(sqliteException.SqliteErrorCode))
                            {
                                string fileName = this.owner.xe.UncheckPane;
                                this.owner.Dispose();
                                this.owner._storageManager.ClearGroup(fileName);
                            }
                        }
                        else
                        {
                            this.owner.xf?.Invoke(ex);
                        }
                        try
                        {
                            await Task.Delay(60000, this.token);
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// isEmpty is set only when the query returns no row. When a row exists, the open reader is
        /// handed to _masterStorage.DisconnectDatabase, and the watcher keeps waiting.
        /// </summary>
        private sealed class PendingCheck
        {
            public bool isEmpty;
            public CleanupWatcher watcher;

            internal void Execute(SqliteConnection connection)
            {
                using (ConditionInvoker conditionInvoker = this.watcher.owner.xe.ResolveBitmap<IconSerializer>(true).DisableDatabase())
                {
                    if (conditionInvoker.Read())
                    {
                        bool disconnected = this.watcher.owner._masterStorage.DisconnectDatabase(conditionInvoker);
                        return;
                    }
                    this.isEmpty = true;
                }
            }
        }

        /// <summary>
        /// One shared instance and lazily cached delegates to its methods. The ?? assignments at
        /// the call sites build each delegate on first use. The caching is not synchronized, so two
        /// threads may each build one; the later assignment is kept, and both call the same method.
        /// </summary>
        [Serializable]
        private sealed class Handlers
        {
            public static readonly Handlers Instance = new Handlers();

            public static Action<string> processAfterCleanup;

            public static Action<SqliteConnection> linkMasterFile;

            public static Action<SqliteConnection> runCleanupStatement;

            public static Func<DirectoryType, bool> isMergeable;

            public static Action<SqliteConnection> resetActivator;

            public static Action<SqliteConnection> runCleanupAfterMove;

            public static Action<string> processAfterClose;

            public static Action<string> processAfterIdle;

            internal void ProcessFileAfterCleanup(string file)
            {
                ControlInvoker.AllocateFile(file);
            }

            /// <summary>
            /// Formats the full path of the PublishGroup(19472) file in StoreScope.nameAvailable
            /// into the command text and runs it on the connection it is given, which SplitSession
            /// makes the target's.
            /// </summary>
            internal void LinkMasterFile(SqliteConnection connection)
            {
                SqliteCommand sqliteCommand = connection.CreateCommand();
                try
                {
                    sqliteCommand.CommandText = string.Format(ViewTree.PublishGroup(108365), System.IO.Path.Combine(StoreScope.nameAvailable, ViewTree.PublishGroup(19472)));
                    sqliteCommand.ExecuteNonQuery();
                    sqliteCommand.Parameters.Clear();
                }
                finally
                {
                    if (sqliteCommand != null)
                    {
                        sqliteCommand.Dispose();
                    }
                }
            }

            /// <summary>
            /// Runs the same PublishGroup(24889) text as RunCleanupAfterMove. The two methods give
            /// SplitSession and MoveSessionData separate cached delegates.
            /// </summary>
            internal void RunCleanupStatement(SqliteConnection connection)
            {
                SqliteCommand sqliteCommand = connection.CreateCommand();
                try
                {
                    sqliteCommand.CommandText = ViewTree.PublishGroup(24889);
                    sqliteCommand.ExecuteNonQuery();
                    sqliteCommand.Parameters.Clear();
                }
                finally
                {
                    if (sqliteCommand != null)
                    {
                        sqliteCommand.Dispose();
                    }
                }
            }

            /// <summary>
            /// Used as the Where filter that picks the previous directory in SplitSession.
            /// </summary>
            internal bool IsMergeable(DirectoryType directory)
            {
                return directory.FindXmlFile;
            }

            /// <summary>
            /// Runs on the source connection after each written window: ClearGroup first, then
            /// UpdateBuilder.
            /// </summary>
            internal void ResetActivator(SqliteConnection connection)
            {
                Activator.ClearGroup(connection);
                Activator.UpdateBuilder(connection);
            }

            internal void RunCleanupAfterMove(SqliteConnection connection)
            {
                SqliteCommand sqliteCommand = connection.CreateCommand();
                try
                {
                    sqliteCommand.CommandText = ViewTree.PublishGroup(24889);
                    sqliteCommand.ExecuteNonQuery();
                    sqliteCommand.Parameters.Clear();
                }
                finally
                {
                    if (sqliteCommand != null)
                    {
                        sqliteCommand.Dispose();
                    }
                }
            }

            /// <summary>
            /// Same body as the other two file handlers; each of the three has its own cached
            /// delegate.
            /// </summary>
            internal void ProcessFileAfterClose(string file)
            {
                ControlInvoker.AllocateFile(file);
            }

            internal void ProcessFileAfterIdle(string file)
            {
                ControlInvoker.AllocateFile(file);
            }
        }

        /// <summary>
        /// Window state shared between SplitSession and its delegates. CountRows and
        /// CopySessionData read start, end and fromNow when they run, so the delegates cached in
        /// countRows and copyData always see the current window.
        /// </summary>
        private sealed class SplitState
        {
            public MemoryContext owner;
            public int sessionDbId;
            public DateTime start;
            public DateTime end;
            public bool fromNow;
            public Func<SqliteConnection, int> countRows;
            public Action<SqliteConnection> copyData;

            /// <summary>
            /// Binds the row id and both window bounds, converted by FindXmlFile, and returns
            /// column 0 of the first row, or 0 when there is none.
            /// </summary>
            internal int CountRows(SqliteConnection connection)
            {
                ProjectHelper projectHelper = this.owner.xe.ResolveBitmap<ProjectHelper>(true);
                projectHelper.SessionDbID.Value = this.sessionDbId;
                projectHelper.StartTime.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(this.start);
                projectHelper.EndTime.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(this.end);
                using (ConditionInvoker conditionInvoker = projectHelper.DisableDatabase())
                {
                    if (conditionInvoker.Read())
                    {
                        return conditionInvoker.GetInt32(0);
                    }
                }
                return 0;
            }

            /// <summary>
            /// Runs a fixed sequence on the target in one transaction: four commands bound to the
            /// row id, three without parameters, and in fromNow mode three more, the last of them
            /// bound to the row id. Any exception rolls all of it back and is not rethrown, so
            /// SplitSession goes on as if the copy had succeeded.
            /// </summary>
            internal void CopySessionData(SqliteConnection connection)
            {
                using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                {
                    try
                    {
                        using (SqliteCommand sqliteCommand = connection.CreateCommand())
                        {
                            sqliteCommand.CommandText = ViewTree.PublishGroup(108424);
                            sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(16303), this.sessionDbId);
                            sqliteCommand.ExecuteNonQuery();
                            sqliteCommand.Parameters.Clear();
                            sqliteCommand.CommandText = ViewTree.PublishGroup(108956);
                            sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(16303), this.sessionDbId);
                            sqliteCommand.ExecuteNonQuery();
                            sqliteCommand.Parameters.Clear();
                            sqliteCommand.CommandText = ViewTree.PublishGroup(109224);
                            sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(16303), this.sessionDbId);
                            sqliteCommand.ExecuteNonQuery();
                            sqliteCommand.Parameters.Clear();
                            sqliteCommand.CommandText = ViewTree.PublishGroup(109448);
                            sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(16303), this.sessionDbId);
                            sqliteCommand.ExecuteNonQuery();
                            sqliteCommand.Parameters.Clear();
                            sqliteCommand.CommandText = ViewTree.PublishGroup(109768);
                            sqliteCommand.ExecuteNonQuery();
                            sqliteCommand.CommandText = ViewTree.PublishGroup(109944);
                            sqliteCommand.ExecuteNonQuery();
                            sqliteCommand.CommandText = ViewTree.PublishGroup(110108);
                            sqliteCommand.ExecuteNonQuery();
                            if (this.fromNow)
                            {
                                sqliteCommand.CommandText = ViewTree.PublishGroup(110276);
                                sqliteCommand.ExecuteNonQuery();
                                sqliteCommand.Parameters.Clear();
                                sqliteCommand.CommandText = ViewTree.PublishGroup(110502);
                                sqliteCommand.ExecuteNonQuery();
                                sqliteCommand.Parameters.Clear();
                                sqliteCommand.CommandText = ViewTree.PublishGroup(110728);
                                sqliteCommand.Parameters.AddWithValue(ViewTree.PublishGroup(16303), this.sessionDbId);
                                sqliteCommand.ExecuteNonQuery();
                                sqliteCommand.Parameters.Clear();
                            }
                        }
                        sqliteTransaction?.Commit();
                    }
                    catch (Exception)
                    {
                        sqliteTransaction?.Rollback();
                    }
                }
            }
        }

        /// <summary>
        /// Shared by the batch objects of one move. It carries the window, the row id, the source
        /// owner and the target, plus the results that the batches write back.
        /// </summary>
        private sealed class MoveState
        {
            public DirectoryType target;
            public DateTime start;
            public DateTime end;
            public int sessionDbId;
            public MemoryContext owner;
            public int affected;
            public bool done;
            public int deleted;

            /// <summary>
            /// The transaction is disposed in finally. If any step throws before Commit, disposing
            /// it rolls back everything done here and the exception reaches MoveSessionData through
            /// SaveServer.
            /// </summary>
            internal void Prepare(SqliteConnection connection)
            {
                SqliteTransaction sqliteTransaction = connection.BeginTransaction();
                try
                {
                    SolutionManager solutionManager = this.target.ResolveBitmap<SolutionManager>(true);
                    solutionManager.StartTime.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(this.start);
                    solutionManager.EndTime.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(this.end);
                    solutionManager.SessionDbID.Value = this.sessionDbId;
                    solutionManager.FindXmlFile();
                    PartitionTree partitionTree = this.target.ResolveBitmap<PartitionTree>(true);
                    partitionTree.SessionDbID.Value = this.sessionDbId;
                    partitionTree.FindXmlFile();
                    using (SqliteCommand sqliteCommand = connection.CreateCommand())
                    {
                        sqliteCommand.CommandText = ViewTree.PublishGroup(110960);
                        sqliteCommand.ExecuteNonQuery();
                    }
                    sqliteTransaction?.Commit();
                }
                finally
                {
                    if (sqliteTransaction != null)
                    {
                        sqliteTransaction.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// One batch of the object phase. Load fills ids from column 0 and a text list from column
        /// 1 of the source. InsertValues and InsertIds write them to the target, and DeleteMoved
        /// removes them from the source.
        /// </summary>
        private sealed class ObjectBatch
        {
            public StringBuilder values;
            public List<int> ids;
            public MoveState state;

            internal void Load(SqliteConnection connection)
            {
                StubEventArgs stubEventArgs = this.state.owner.xe.ResolveBitmap<StubEventArgs>(true);
                stubEventArgs.SessionDbID.Value = this.state.sessionDbId;
                // Here the bounds go through ToUniversalTime before conversion, while CountRows,
                // Prepare and RowBatch.Load convert them as they are.
                stubEventArgs.StartTime.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(this.state.start.ToUniversalTime());
                stubEventArgs.EndTime.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(this.state.end.ToUniversalTime());
                using (ConditionInvoker conditionInvoker = stubEventArgs.DisableDatabase())
                {
                    bool isFirst = true;
                    while (conditionInvoker.Read())
                    {
                        if (isFirst)
                        {
                            isFirst = false;
                            // The first value is formatted with PublishGroup(24975) and each later
                            // one with PublishGroup(111192), so the list gets a different form for
                            // its first item.
                            this.values.AppendFormat(ViewTree.PublishGroup(24975), conditionInvoker.GetValue(1));
                        }
                        else
                        {
                            this.values.AppendFormat(ViewTree.PublishGroup(111192), conditionInvoker.GetValue(1));
                        }
                        this.ids.Add(conditionInvoker.GetInt32(0));
                    }
                }
            }

            internal void InsertValues(SqliteConnection connection)
            {
                SymbolService symbolService = this.state.target.ResolveBitmap<SymbolService>(true);
                symbolService.IncreasePlugin = this.values.ToString();
                SqliteTransaction sqliteTransaction = connection.BeginTransaction();
                try
                {
                    symbolService.UnregisterPlugin(sqliteTransaction);
                    // affected records the count from the target insert; the loops decide by ids
                    // and values, not by this number.
                    this.state.affected = symbolService.FindXmlFile();
                    using (SqliteCommand sqliteCommand = connection.CreateCommand())
                    {
                        sqliteCommand.CommandText = ViewTree.PublishGroup(111201);
                        sqliteCommand.ExecuteNonQuery();
                    }
                    sqliteTransaction?.Commit();
                }
                finally
                {
                    if (sqliteTransaction != null)
                    {
                        sqliteTransaction.Dispose();
                    }
                }
            }

            internal void InsertIds(SqliteConnection connection)
            {
                using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                {
                    FileStream fileStream = this.state.target.ResolveBitmap<FileStream>(true);
                    // Duplicate ids are removed before joining with the PublishGroup(214)
                    // separator; RowBatch joins its ids without Distinct.
                    fileStream.IncreasePlugin = string.Join<int>(ViewTree.PublishGroup(214), this.ids.Distinct<int>());
                    fileStream.UnregisterPlugin(sqliteTransaction);
                    this.state.affected = fileStream.FindXmlFile();
                    SqliteCommand sqliteCommand = connection.CreateCommand();
                    try
                    {
                        sqliteCommand.CommandText = ViewTree.PublishGroup(111421);
                        sqliteCommand.ExecuteNonQuery();
                    }
                    finally
                    {
                        if (sqliteCommand != null)
                        {
                            sqliteCommand.Dispose();
                        }
                    }
                    sqliteTransaction?.Commit();
                }
            }

            /// <summary>
            /// Both statements are built first. Inside one transaction, the id delete runs only
            /// when there are ids and the value delete only when the list is not empty.
            /// </summary>
            internal void DeleteMoved(SqliteConnection connection)
            {
                Function function = this.state.owner.xe.ResolveBitmap<Function>(true);
                AssemblyAttribute assemblyAttribute = this.state.owner.xe.ResolveBitmap<AssemblyAttribute>(true);
                function.IncreasePlugin = this.values.ToString();
                assemblyAttribute.IncreasePlugin = string.Join<int>(ViewTree.PublishGroup(214), this.ids.Distinct<int>());
                using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                {
                    if (this.ids.Any<int>())
                    {
                        assemblyAttribute.UnregisterPlugin(sqliteTransaction);
                        assemblyAttribute.FindXmlFile();
                    }
                    if (this.values.Length > 0)
                    {
                        function.UnregisterPlugin(sqliteTransaction);
                        function.FindXmlFile();
                    }
                    sqliteTransaction?.Commit();
                }
            }
        }

        /// <summary>
        /// Batch of the row phase. Ids are loaded for the window, copied to the target through
        /// AspectCollection, then deleted from the source through ActionDesigner, each step in its
        /// own transaction.
        /// </summary>
        private sealed class RowBatch
        {
            public List<int> ids;
            public MoveState state;

            internal void Load(SqliteConnection connection)
            {
                DockingPaneDictionary dockingPaneDictionary = this.state.owner.xe.ResolveBitmap<DockingPaneDictionary>(true);
                dockingPaneDictionary.SessionDbID.Value = this.state.sessionDbId;
                dockingPaneDictionary.StartTime.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(this.state.start);
                dockingPaneDictionary.EndTime.Value = Utils.SelectionContextSymbolDictionary.FindXmlFile(this.state.end);
                using (ConditionInvoker conditionInvoker = dockingPaneDictionary.DisableDatabase())
                {
                    while (conditionInvoker.Read())
                    {
                        this.ids.Add(conditionInvoker.GetInt32(0));
                    }
                }
            }

            internal void Copy(SqliteConnection connection)
            {
                AspectCollection aspectCollection = this.state.target.ResolveBitmap<AspectCollection>(true);
                aspectCollection.IncreasePlugin = string.Join<int>(ViewTree.PublishGroup(214), this.ids);
                using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                {
                    using (SqliteCommand sqliteCommand = connection.CreateCommand())
                    {
                        aspectCollection.UnregisterPlugin(sqliteTransaction);
                        this.state.affected = aspectCollection.FindXmlFile();
                        // A copy that affects nothing marks the move done. MoveSessionData's row
                        // loop then ends after this batch has been deleted from the source.
                        if (this.state.affected <= 0)
                        {
                            this.state.done = true;
                        }
                        using (SqliteCommand sqliteCommand2 = connection.CreateCommand())
                        {
                            sqliteCommand2.CommandText = ViewTree.PublishGroup(111641);
                            sqliteCommand2.ExecuteNonQuery();
                        }
                        sqliteTransaction?.Commit();
                    }
                }
            }

            internal void Delete(SqliteConnection connection)
            {
                ActionDesigner actionDesigner = this.state.owner.xe.ResolveBitmap<ActionDesigner>(true);
                actionDesigner.IncreasePlugin = string.Join<int>(ViewTree.PublishGroup(214), this.ids);
                using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                {
                    actionDesigner.UnregisterPlugin(sqliteTransaction);
                    this.state.deleted = actionDesigner.FindXmlFile();
                    sqliteTransaction.Commit();
                }
            }
        }

        /// <summary>
        /// Fills the shared map from the source with row id as key and session id as value. Rows
        /// with a NULL second column are skipped.
        /// </summary>
        private sealed class SessionQueue
        {
            public ConcurrentDictionary<int, string> sessions;
            public MemoryContext owner;

            internal void Load(SqliteConnection connection)
            {
                using (SqliteCommand sqliteCommand = connection.CreateCommand())
                {
                    sqliteCommand.CommandText = ViewTree.PublishGroup(111825);
                    ReaderValue readerValue = new ReaderValue();
                    readerValue.reader = sqliteCommand.ExecuteReader();
                    using (readerValue.reader)
                    {
                        while (readerValue.reader.Read())
                        {
                            if (readerValue.reader.GetValue(1) != System.DBNull.Value)
                            {
                                // On a key that already exists, the update delegate returns the
                                // value from the current reader row, so the most recent read
                                // replaces the stored session id.
                                this.sessions.AddOrUpdate(readerValue.reader.GetInt32(0), readerValue.reader.GetString(1), readerValue.update ?? (readerValue.update = new Func<int, string, string>(readerValue.CurrentValue)));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the open reader so the update delegate can read column 1 of the current row; it is
        /// valid only while Load is on that row.
        /// </summary>
        private sealed class ReaderValue
        {
            public SqliteDataReader reader;
            public Func<int, string, string> update;

            internal string CurrentValue(int key, string existing)
            {
                return this.reader.GetString(1);
            }
        }

        /// <summary>
        /// Counts for one row id, read from the source by RunMigration to decide whether a session
        /// is finished.
        /// </summary>
        private sealed class SessionCounts
        {
            public int sessionDbId;
            public int bookmarkCount;
            public int contextCount;
            public SessionQueue queue;

            internal void Execute(SqliteConnection connection)
            {
                BookmarkSet bookmarkSet = this.queue.owner.xe.ResolveBitmap<BookmarkSet>(true);
                bookmarkSet.SessionDbID.Value = this.sessionDbId;
                // Convert.ToInt32 turns a null scalar into 0, which counts as nothing left.
                this.bookmarkCount = Convert.ToInt32(bookmarkSet.CloseComponent());
                Context context = this.queue.owner.xe.ResolveBitmap<Context>(true);
                context.SessionDbID.Value = this.sessionDbId;
                this.contextCount = Convert.ToInt32(context.CloseComponent());
            }
        }

        /// <summary>
        /// Reads the stored version and a validity flag, then runs every numbered step above the
        /// stored version, in order. Each step runs in its own transaction and ends by setting
        /// version to its own number. A file at version 9 runs steps 10 through 17 in eight
        /// transactions; a step that throws stops the rest, and the steps committed before it stay
        /// applied.
        /// </summary>
        private sealed class SchemaUpgrade
        {
            public bool needsCheckpoint;
            public MemoryContext owner;

            internal void Execute(SqliteConnection connection)
            {
                int version;
                bool isValid;
                SqliteCommand sqliteCommand = connection.CreateCommand();
                try
                {
                    sqliteCommand.CommandText = ViewTree.PublishGroup(111896);
                    // Convert.ToInt32 of a null scalar gives 0, so a missing value counts as
                    // version 0 and every step runs.
                    version = Convert.ToInt32(sqliteCommand.ExecuteScalar());
                    sqliteCommand.CommandText = ViewTree.PublishGroup(111935);
                    isValid = Convert.ToBoolean(sqliteCommand.ExecuteScalar());
                }
                finally
                {
                    if (sqliteCommand != null)
                    {
                        sqliteCommand.Dispose();
                    }
                }
                // An invalid file is closed and the flag is cleared. A negative version skips
                // ClearGroup. The name is read before Dispose sets xe to null, and the method
                // returns at once because xe is then gone.
                if (!isValid)
                {
                    string fileName = this.owner.xe.UncheckPane;
                    MemoryContext.useLegacySessionsFile = false;
                    this.owner.Dispose();
                    if (version >= 0)
                    {
                        this.owner._storageManager.ClearGroup(fileName);
                    }
                    return;
                }
                if (version > 17)
                {
                    throw new DialogDesigner(string.Format(ViewTree.PublishGroup(112083), version, 17));
                }
                // needsCheckpoint is fixed from the starting version before any step runs.
                this.needsCheckpoint = (version < 17);
                if (version < 2)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = ViewTree.PublishGroup(112231);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(112348);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(112562);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 2;
                        }
                    }
                }
                if (version < 3)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = ViewTree.PublishGroup(112609);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(112710);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(112844);
                            // The ids are collected first and updated only after the reader is
                            // disposed, because the same command object runs the updates. Each id
                            // then gets a fresh Guid string under PublishGroup(16559), with the
                            // parameters cleared after every row.
                            List<int> list = new List<int>();
                            using (SqliteDataReader sqliteDataReader = command.ExecuteReader())
                            {
                                while (sqliteDataReader.Read())
                                {
                                    int id = sqliteDataReader.GetInt32(0);
                                    list.Add(id);
                                }
                            }
                            using (List<int>.Enumerator enumerator = list.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    int id = enumerator.Current;
                                    command.CommandText = ViewTree.PublishGroup(112943);
                                    command.Parameters.AddWithValue(ViewTree.PublishGroup(16559), Guid.NewGuid().ToString());
                                    command.Parameters.AddWithValue(ViewTree.PublishGroup(17115), id);
                                    command.ExecuteNonQuery();
                                    command.Parameters.Clear();
                                }
                            }
                            command.CommandText = ViewTree.PublishGroup(113058);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 3;
                        }
                    }
                }
                if (version < 4)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = ViewTree.PublishGroup(113105);
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                            command.CommandText = ViewTree.PublishGroup(113399);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 4;
                        }
                    }
                }
                if (version < 5)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = ViewTree.PublishGroup(113446);
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                            command.CommandText = ViewTree.PublishGroup(113515);
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                            command.CommandText = ViewTree.PublishGroup(113578);
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                            command.CommandText = ViewTree.PublishGroup(113629);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 5;
                        }
                    }
                }
                if (version < 6)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = ViewTree.PublishGroup(113676);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(113834);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(113992);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 6;
                        }
                    }
                }
                if (version < 7)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = ViewTree.PublishGroup(114039);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(115305);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 7;
                        }
                    }
                }
                if (version < 8)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = ViewTree.PublishGroup(115352);
                            using (SqliteDataReader sqliteDataReader = command.ExecuteReader())
                            {
                                // A second command is needed because the first one still has its
                                // reader open. Each row's text gets two replacements and is
                                // written back only when the result differs from the original.
                                using (SqliteCommand updateCommand = connection.CreateCommand())
                                {
                                    updateCommand.CommandText = ViewTree.PublishGroup(115506);
                                    while (sqliteDataReader.Read())
                                    {
                                        int id = sqliteDataReader.GetInt32(0);
                                        string original = sqliteDataReader.GetString(1);
                                        string text = original;
                                        text = text.Replace(ViewTree.PublishGroup(115646), ViewTree.PublishGroup(115745));
                                        text = text.Replace(ViewTree.PublishGroup(115778), ViewTree.PublishGroup(115910));
                                        if (original != text)
                                        {
                                            updateCommand.Parameters.AddWithValue(ViewTree.PublishGroup(18758), text);
                                            updateCommand.Parameters.AddWithValue(ViewTree.PublishGroup(17115), id);
                                            updateCommand.ExecuteNonQuery();
                                            updateCommand.Parameters.Clear();
                                        }
                                    }
                                }
                            }
                            command.CommandText = ViewTree.PublishGroup(115945);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 8;
                        }
                    }
                }
                if (version < 9)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            // Step 9 formats only the settingsTables entries, with the same text
                            // CreateTables uses, then runs PublishGroup(115992).
                            foreach (KeyValuePair<string, string[]> keyValuePair in MemoryContext.settingsTables)
                            {
                                command.CommandText = string.Format(ViewTree.PublishGroup(19679), keyValuePair.Key, string.Join(ViewTree.PublishGroup(304), keyValuePair.Value));
                                command.ExecuteNonQuery();
                            }
                            command.CommandText = ViewTree.PublishGroup(115992);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 9;
                        }
                    }
                }
                if (version < 10)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = ViewTree.PublishGroup(116039);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(116183);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 10;
                        }
                    }
                }
                if (version < 11)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            // Step 11 applies baseIndexes only, with the same command assembly as
                            // CreateIndexes.
                            foreach (IndexDefinition index in MemoryContext.baseIndexes)
                            {
                                string columns = string.Join(ViewTree.PublishGroup(3681), index.Columns);
                                string indexName = string.Concat(index.Table, ViewTree.PublishGroup(3681), columns);
                                string columnList = string.Join(ViewTree.PublishGroup(304), index.Columns);
                                command.CommandText = string.Concat(new string[]
                                {
                                    ViewTree.PublishGroup(19599),
                                    index.Unique ? ViewTree.PublishGroup(19614) : "",
                                    ViewTree.PublishGroup(19627),
                                    indexName,
                                    ViewTree.PublishGroup(19670),
                                    index.Table,
                                    ViewTree.PublishGroup(3673),
                                    columnList,
                                    ViewTree.PublishGroup(3678)
                                });
                                command.ExecuteNonQuery();
                            }
                            command.CommandText = ViewTree.PublishGroup(116232);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 11;
                        }
                    }
                }
                if (version < 12)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            // Step 12 applies extendedIndexes only, one step after baseIndexes.
                            foreach (IndexDefinition index in MemoryContext.extendedIndexes)
                            {
                                string columns = string.Join(ViewTree.PublishGroup(3681), index.Columns);
                                string indexName = string.Concat(index.Table, ViewTree.PublishGroup(3681), columns);
                                string columnList = string.Join(ViewTree.PublishGroup(304), index.Columns);
                                command.CommandText = string.Concat(new string[]
                                {
                                    ViewTree.PublishGroup(19599),
                                    index.Unique ? ViewTree.PublishGroup(19614) : "",
                                    ViewTree.PublishGroup(19627),
                                    indexName,
                                    ViewTree.PublishGroup(19670),
                                    index.Table,
                                    ViewTree.PublishGroup(3673),
                                    columnList,
                                    ViewTree.PublishGroup(3678)
                                });
                                command.ExecuteNonQuery();
                            }
                            command.CommandText = ViewTree.PublishGroup(116281);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 12;
                        }
                    }
                }
                if (version < 13)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = ViewTree.PublishGroup(116330);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(116486);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 13;
                        }
                    }
                }
                if (version < 14)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = ViewTree.PublishGroup(116535);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(116638);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(116739);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(116875);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(116974);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(117120);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(117233);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 14;
                        }
                    }
                }
                if (version < 15)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = ViewTree.PublishGroup(117282);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(117389);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(117492);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(117644);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(117798);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 15;
                        }
                    }
                }
                if (version < 16)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = ViewTree.PublishGroup(117847);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(117972);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 16;
                        }
                    }
                }
                if (version < 17)
                {
                    using (SqliteTransaction sqliteTransaction = connection.BeginTransaction())
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = ViewTree.PublishGroup(118021);
                            command.ExecuteNonQuery();
                            command.CommandText = ViewTree.PublishGroup(118173);
                            command.ExecuteNonQuery();
                            sqliteTransaction?.Commit();
                            version = 17;
                        }
                    }
                }
                if (version < 17)
                {
                    MemoryContext.WriteSchemaVersion(connection);
                }
            }
        }
    }
}
