using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace CoreLib
{
    public partial class StoreScope : StoreSet, IDisposable
    {
        public const string colorInstance = "SampleSets";

        public const string nextAddress = "Corrupt";
        public const string rootNode = "sessions.ppdata";

        public static string nameAvailable;
        public static Action<Exception> zv;

        private static ConcurrentDictionary<string, Activator> _sessions =
            new ConcurrentDictionary<string, Activator>();

        private static object _syncRoot = new object();

        public static string GenerateEditor => Path.Combine(FileInvoker.ProductInfo.AppDataFolder, ViewTree.PublishGroup(53050));

        private static ISQLite3Provider _provider = ClientSerializer.colorInstance;

        private static object _providerSyncRoot = new object();

        private static Dictionary<int, bool> _sqliteExceptionCodeWhiteList = new Dictionary<int, bool>
        {
            {5, true}, {6, false}, {7, true}, {13, true}, {15, false}, {19, false}, {20, false}, {261, false},
            {275, false}, {283, false},
            {1299, false}
        };

        public event PaneConverter IncreasePlugin;

        public event Action<Exception> PublishGroup;

        public event NetworkAttribute ClearMenuItem;

        public event NetworkAttribute SearchBookmark;

        public static ConcurrentDictionary<string, Activator> EnableVector
        {
            get => _sessions;
            private set => _sessions = value;
        }

        public static ISQLite3Provider GenerateServer
        {
            get => _provider;
            set => _provider = value;
        }

        public static Dictionary<int, bool> SqliteExceptionCodeWhiteList
        {
            get => _sqliteExceptionCodeWhiteList;
            set => _sqliteExceptionCodeWhiteList = value;
        }

        public StubConverter LegacyStorage
        {
            get => _legacyStorage;
            private set => _legacyStorage = value;
        }

        public bool ManualWalCheckpointsEnabled
        {
            get => _manualWalCheckpointsEnabled;
            set => _manualWalCheckpointsEnabled = value;
        }

        public WindowResolver MasterStorage => _masterStorage;

        private ToolboxList _masterStorage { get; set; }

        private bool DisposeProcess => _masterStorage.ClearIcon;

        public static StoreScope
            DeleteBitmap<TProvider>(
            Func<int> resolutionProvider,
            string storePath,
            bool flag = false,
            Action onStarted = null,
            Action<Exception> errorHandler = null)
            where TProvider : ISQLite3Provider, new()
        {
            // The caller's cultures are saved and both are switched to invariant so that
            // formatting during construction does not depend on the user's locale; the finally
            // block restores them even when construction throws.
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // The store root is static, so creating a second scope repoints every static path
            // helper (RegisterComponent, SelectMenuItem, NavigateDisk) at the new root.
            nameAvailable = storePath;
            StoreScope
                storeScope = null;
            try
            {
                // The provider must be set before the constructor runs, because ListDevice passes
                // GenerateServer to raw.SetProvider on every connection.
                GenerateServer = System.Activator.CreateInstance<TProvider>();
                try
                {
                    // The resolution is read through a delegate on each call, so a change in the
                    // returned value affects the next folder or range computed, not ones already
                    // built.
                    storeScope = new StoreScope(
                        () => (ToolboxList.ResourceInvoker)resolutionProvider(), storePath, flag, errorHandler, onStarted);
                    return storeScope;
                }
                catch
                {
                    // storeScope is only assigned once the constructor returns, so on a
                    // constructor failure it is still null and nothing is disposed here.
                    storeScope?.Dispose();
                    throw;
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// With initialize false the connection is returned unopened; with true it is opened, the
        /// four Activator steps run in this order, and it is closed again before being returned.
        /// </summary>
        public static SqliteConnection ListDevice(string databasePath, bool initialize = false)
        {
            // SetProvider is called on every connection so the raw layer always uses the provider
            // last assigned to GenerateServer.
            raw.SetProvider(GenerateServer);
            SqliteConnection connection;
            var builder =
                new SqliteConnectionStringBuilder { DataSource = databasePath, Cache = SqliteCacheMode.Private, };
            if (ConnectionSite.DisableDatabase)
                connection = new SqliteConnection(builder.ConnectionString);
            else
                connection = new PathEditor(builder.ConnectionString);

            if (!initialize)
                return connection;
            connection.Open();
            Activator
                .EnableReference
                (connection);
            Activator
                .FindPartition
                (connection);
            Activator
                .UpdateBuilder
                (connection);
            Activator
                .ListVector
                (connection);
            connection.Close();
            return connection;
        }

        public static long? SelectMenuItem()
        {
            // Returns null when the legacy flag is off or the legacy file is absent, so callers
            // must treat null as "no legacy file" rather than zero bytes.
            if (MemoryContext.useLegacySessionsFile)
            {
                var legacyFilePath = Path.Combine(nameAvailable, "SessionOverwrite.sdb");

                if (File.Exists(legacyFilePath))
                {
                    var legacyFile = new FileInfo(legacyFilePath);
                    return legacyFile?.Length;
                }
            }

            return (long?)null;
        }

        /// <summary>
        /// Returns null on any failure; the exception is swallowed and not passed to PublishGroup,
        /// so callers only see the null.
        /// </summary>
        public ActivityInvoker NavigateControl(
            string sessionId,
            string target,
            string magnetoId = "",
            string sentinelId = "",
            long hubSentinelId = 0,
            long hubSessionId = 0,
            Seldevel.Controller.CollectorMode collectorMode = Seldevel.Controller.CollectorMode.Local,
            bool flag = false
            )
        {
            // One UTC timestamp is taken up front so the session path and the stored period range
            // are derived from the same instant.
            DateTime timeStamp = DateTime.UtcNow;

            try
            {
                // This call may create the period folder on disk, because FindAction is called
                // with createDirectory true.
                var sessionPath = ProcessView(target, sessionId, timeStamp, false);

                var folderName = new DirectoryInfo(Path.GetDirectoryName(sessionPath)).Name;
                var sessionFileName = Path.GetFileName(sessionPath);

                var todayFile = _masterStorage.GenerateServer(
                    IncreasePane(timeStamp), folderName, sessionFileName, sessionId, true);
                Activator sessionController = new Activator(
                    this, PublishGroup, todayFile, _masterStorage)
                {
                    SessionID = sessionId,
                    OriginalTarget = target,
                    SentinelID = sentinelId,
                    HubSentinelID = hubSentinelId,
                    MagnetoID = magnetoId,
                    CollectorMode = collectorMode,
                    HubSessionID = hubSessionId
                };

                var sessionDbId = _masterStorage.DeleteBitmap(sessionController);

                _masterStorage.FreeSelection(
                    new PartitionType
                        { xr = sessionDbId, xs = sessionId, colorInstance = new List<DirectoryType> { todayFile } },
                    true);

                // A later session with the same id replaces the earlier controller in the shared
                // map, so the old one no longer receives queued writes.
                EnableVector.AddOrUpdate(sessionId, sessionController,
                    (key, existing) => sessionController);
                return sessionController;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string ProcessView(string target, string sessionId, DateTime timeStamp, bool flag = false)
        {
            string sessionName = sessionId;
            // Only ids that parse as a GUID are reformatted; any other id is used as the file name
            // part unchanged.
            if (Guid.TryParse(sessionId, out var sessionGuid))
                sessionName = BuilderSerializer.PublishGroup(sessionGuid);

            // Dots in the target are replaced with underscores before sanitising, and the result
            // is cut to 40 characters to bound the file name length.
            string indexName = Utils.ToolbarConverterSymbolDictionary.QuoteDrive(target.Replace('.', '_'), '_');
            if (indexName.Length > 40)
                indexName = indexName.Substring(0, 40);
            string yearFolder = FindAction(timeStamp, out string periodName, true);

            string fileName =
                string.Format(
                    ViewTree.PublishGroup(53065), indexName, sessionName,
                    periodName);
            // The formatted name is sanitised a second time because the session and period parts
            // were not sanitised before being joined in.
            fileName = Utils.ToolbarConverterSymbolDictionary.QuoteDrive(fileName, '_');

            string result = Path.Combine(yearFolder, fileName);
            return result;
        }

        public string CloseComponent(string sessionId)
        {
            // The master store is updated first, then the legacy store, and the event fires last,
            // so listeners see the session already removed.
            MasterStorage.CloseComponent(sessionId);

            LegacyStorage?.QuoteDrive(sessionId);
            SearchBookmark?.Invoke(sessionId);
            return sessionId;
        }

        public void Dispose()
        {
            FreeSelection(true);
            GC.SuppressFinalize(this);
        }

        public void
            DeleteVector(bool flag)
        {
            LegacyStorage?.AllocateFile(flag);
        }

        public Seldevel.Persistence.ISessionSnapshot[] AllocateFile()
        {
            return
                MasterStorage.UncheckPane();
        }

        public void
            SaveTextFile(out DateTime start, out DateTime end, string sessionId,
                long hubId)
        {
            MasterStorage.SearchBookmark(out start, out end, sessionId, hubId);
        }

        public Seldevel.Persistence.ISessionSnapshot[] UncheckPane(
            string sessionId)
        {
            return
                MasterStorage.AllocateFile(sessionId);
        }

        public long FindXmlFile(string sessionId)
        {
            return
                MasterStorage.ClearMenuItem(sessionId);
        }

        public string FindAction(DateTime timeStamp, out string periodName,
            bool createDirectory = true)
        {
            var resolution = AttachReference();
            return RegisterComponent(timeStamp, resolution, out periodName, createDirectory);
        }

        /// <summary>
        /// Builds the folder as the year followed by parts chosen by resolution; month, week and
        /// day parts are exclusive, while the hour-level and five-minute parts are appended on top
        /// when the resolution reaches them.
        /// </summary>
        public static string RegisterComponent(DateTime timeStamp, ToolboxList.ResourceInvoker resolution, out string periodName,
            bool createDirectory = true)
        {
            StringBuilder folder = new StringBuilder(string.Format("{0}", timeStamp.Year));
            // The week number uses the current culture's calendar, so the folder for a given date
            // can differ between cultures.
            Calendar cal = DateTimeFormatInfo.CurrentInfo.Calendar;
            if (resolution == ToolboxList.ResourceInvoker.nextAddress)
            {
                folder.AppendFormat(ViewTree.PublishGroup(53108), timeStamp.ToString("MM", CultureInfo.CurrentCulture));
            }
            else if (resolution == ToolboxList.ResourceInvoker.rootNode)
            {
                // Weeks start on Sunday and week 1 is the week containing January 1st.
                int week = cal.GetWeekOfYear(timeStamp, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                folder.AppendFormat("{0}", week);
            }
            else if (resolution >= ToolboxList.ResourceInvoker.nameAvailable)
            {
                folder.AppendFormat(ViewTree.PublishGroup(53133), timeStamp.ToString("MM", CultureInfo.CurrentCulture), timeStamp.ToString("dd", CultureInfo.CurrentCulture));
            }

            if (resolution >= ToolboxList.ResourceInvoker.queryHandle)
            {
                folder.AppendFormat(ViewTree.PublishGroup(53108), timeStamp.ToString("HH", CultureInfo.CurrentCulture));
            }

            if (resolution == ToolboxList.ResourceInvoker.versionHeader)
            {
                // Rounds the minute down to a multiple of five, e.g. 17 becomes 15 and 4 becomes
                // 0; the wrap to 59 is never reached because 0 already stops the loop.
                int minOff = timeStamp.Minute;
                while (minOff % 5 > 0)
                {
                    minOff--;
                    if (minOff == -1)
                    {
                        minOff = 59;
                    }
                }
                folder.AppendFormat(ViewTree.PublishGroup(53155), minOff);
            }

            // periodName is trimmed but the folder path below uses the untrimmed text.
            periodName = folder.ToString().Trim();
            string path = Path.Combine(StoreScope.nameAvailable, ViewTree.PublishGroup(12197), folder.ToString() ?? string.Empty);
            if (createDirectory)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            return path;
        }

        /// <summary>
        /// Each range ends one millisecond before the next period starts, e.g. a month range for
        /// March 2024 runs from 2024-03-01 00:00:00.000 to 2024-03-31 23:59:59.999.
        /// </summary>
        public static Seldevel.Common.DateTimeRange
            CloseServer(DateTime timeStamp, ToolboxList.ResourceInvoker resolution)
        {
            var start = DateTime.MinValue;
            var end = DateTime.MaxValue;

            // A resolution with no case keeps the full DateTime.MinValue to DateTime.MaxValue
            // range.
            switch (resolution)
            {
                case ToolboxList.ResourceInvoker.colorInstance:
                    // The new DateTime has Kind Unspecified, so the range loses the UTC kind of
                    // the input timestamp.
                    start = new DateTime(timeStamp.Year, 1, 1);
                    end = start.AddYears(1).AddMilliseconds(-1);
                    break;
                case ToolboxList.ResourceInvoker.nextAddress:
                    start = new DateTime(timeStamp.Year, timeStamp.Month, 1);
                    end = start.AddMonths(1).AddMilliseconds(-1);
                    break;
                case ToolboxList.ResourceInvoker.rootNode:
                    var week = Seldevel.Common.DateTimeRange.GetWeekRange(timeStamp);
                    start = week.Start;
                    end = week.End;
                    break;
                case ToolboxList.ResourceInvoker.nameAvailable:
                    start = new DateTime(timeStamp.Year, timeStamp.Month, timeStamp.Day);
                    end = start.AddDays(1).AddMilliseconds(-1);
                    break;
                case ToolboxList.ResourceInvoker.queryHandle:
                    start = new DateTime(timeStamp.Year, timeStamp.Month, timeStamp.Day, timeStamp.Hour, 0, 0);
                    end = start.AddHours(1).AddMilliseconds(-1);
                    break;
                case ToolboxList.ResourceInvoker.versionHeader:
                    // Same round-down as in RegisterComponent, so the five-minute range lines up
                    // with the five-minute folder, e.g. 10:17 gives 10:15:00.000 to 10:19:59.999.
                    int minOff = timeStamp.Minute;
                    while (minOff % 5 > 0)
                    {
                        minOff--;
                        if (minOff == -1)
                        {
                            minOff = 59;
                        }
                    }
                    start = new DateTime(timeStamp.Year, timeStamp.Month, timeStamp.Day, timeStamp.Hour, minOff, 0);
                    end = start.AddMinutes(5).AddMilliseconds(-1);
                    break;
            }

            return new Seldevel.Common.DateTimeRange(start, end);
        }

        public Seldevel.Common.DateTimeRange
            IncreasePane(long ticks)
        {
            return
                IncreasePane(
                    Utils.SelectionContextSymbolDictionary.DisableDatabase(ticks));
        }

        public Seldevel.Common.DateTimeRange
            IncreasePane(DateTime timeStamp)
        {
            return
                CloseServer(timeStamp, AttachReference());
        }

        public Assembly UnregisterPlugin(string sessionId)
        {
            return
                _masterStorage?.QuoteBookmark(sessionId);
        }

        public Seldevel.Persistence.ISessionSyncState[] DisableDatabase(string sessionId)
        {
            return
                _masterStorage?.FindXmlFile(sessionId);
        }

        /// <summary>
        /// If the master store is already disposed the null propagation stops before
        /// DisableDatabase runs, and the method returns null.
        /// </summary>
        public string SaveServer(string sessionId) => _masterStorage?.DisableDatabase(sessionId).Item2;

        /// <summary>
        /// Returns false after disposal, when the master store is null.
        /// </summary>
        public bool QuoteBookmark() => _masterStorage?.FindAssistant() ?? false;

        public void FindAssistant(int threshold)
        {
            // Listeners get the full list of ids before any session is closed; each id is then
            // closed through CloseComponent, which also raises SearchBookmark.
            var sessionIds = _masterStorage.AttachMemory(threshold);
            IncreasePlugin?.Invoke(sessionIds);
            foreach (var sessionId in sessionIds)
                CloseComponent(sessionId);
        }

        public string[] ResolveBitmap()
        {
            return
                MasterStorage.UnregisterPlugin();
        }

        public ActivityInvoker QuoteDrive(string sessionId, bool flag)
        {
            try
            {
                // The partition lookup runs before the null check, so it is called for ids that
                // have no stored session too.
                var storedSession = _masterStorage.AttachReference(sessionId);
                var partitionInfo =
                    MasterStorage.DisableDatabase(sessionId);
                if (storedSession is null)
                {
                    return null;
                }

                _masterStorage.FreeSelection(
                    new PartitionType
                        { xr = partitionInfo.Item1, xs = sessionId, colorInstance = new List<DirectoryType> { storedSession } },
                    false);

                Activator
                    sessionController =
                        new Activator(this, PublishGroup, storedSession, _masterStorage);
                // If the controller cannot attach, the exception is caught below and the method
                // returns null, leaving the shared map unchanged.
                if (!sessionController.AttachMemory(sessionId, true))
                {
                    throw new Exception(
                        ProcessInfo.PublishGroup(ViewTree.PublishGroup(53170), sessionId, ViewTree.PublishGroup(53187)));
                }

                EnableVector.AddOrUpdate(sessionId, sessionController,
                    (key, existing) => sessionController);
                return sessionController;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void ClearIcon(LineService persistAction, string sessionId, long timeStamp)
        {
            // Only queues the write and wakes the worker; the write happens later on the
            // background thread, batched with others for the same session.
            _pendingActions.Enqueue(new ProjectTable()
                {
                    PersistTraceAction = persistAction,
                    SessionID = sessionId,
                    TimeStamp = timeStamp
                }
            );
            // The signal is manual-reset, so several calls before the worker wakes cause a single
            // drain of the queue.
            _pendingSignal.Set();
        }
    }
}
