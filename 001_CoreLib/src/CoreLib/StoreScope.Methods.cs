using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace CoreLib
{
    public partial class StoreScope
    {
        private StoreScope(Func<ToolboxList.ResourceInvoker> resolutionProvider, string storePath, bool flag, Action<Exception> errorHandler, Action onStarted = null)
        {
            _cancellationSource = new CancellationTokenSource();
            _workerCancellation = new CancellationTokenSource();
            _pendingActions = new ConcurrentQueue<ProjectTable>();
            _pendingSignal = new ManualResetEventSlim();

            _resolutionProvider = resolutionProvider;
            _onStarted = onStarted;

            // errorHandler is wrapped in a lambda, so the event always has at least one subscriber
            // even when errorHandler is null.
            PublishGroup += exception => errorHandler?.Invoke(exception);
            try
            {
                _masterStorage = ToolboxList.SaveTextFile(storePath, errorHandler,
                    (directory, exception) => SplitPage(directory, exception), flag,
                    this, onStarted);

                // Errors from the master database go through the same recovery as per-session
                // files.
                _masterStorage.Database.QuoteDrive += exception => SplitPage(_masterStorage.Database, exception);
                LegacyStorage = _masterStorage.LegacyStorage;
            }
            catch (Exception)
            {
                throw;
            }

            // The worker is started last, after the master store exists, because it reads from the
            // shared controller map and the session files.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    AddOutline();
                }
                catch (OperationCanceledException)
                {
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Imports an external session file under a new session id. The source connection stays
        /// open for the whole import, and an exception thrown after Open leaves it unclosed.
        /// </summary>
        public DirectoryType FormatImage(
            string filePath, out string sessionId, out string targetDescription,
            out Seldevel.Common.DateTimeRange storedRange)
        {
            SqliteConnectionStringBuilder builder =
                new SqliteConnectionStringBuilder { DataSource = filePath };
            var sourceConnection = new SqliteConnection(builder.ConnectionString);
            sourceConnection.Open();

            var newSessionId = BuilderSerializer.PublishGroup(Guid.NewGuid());

            sessionId = newSessionId;

            // If session_sync_info has no row, both ticks stay 0 and that value is what gets
            // converted into the stored range.
            long minTicks = 0;
            long maxTicks = 0;
            Assembly sessionInfo = PaneSite.colorInstance;

            using (var command = sourceConnection.CreateCommand())
            {
                command.CommandText =
                    "PRAGMA journal_mode=WAL;";
                using (var reader = command.ExecuteReader())
                    if (reader.Read())
                    {
                        sessionInfo = _masterStorage.NavigateBitmap(reader);
                    }

                command.CommandText =
                    "SELECT minStartDateTimeTicks, maxEndDateTimeTicks FROM session_sync_info LIMIT 1";

                using (var reader = command.ExecuteReader())
                    if (reader.Read())
                    {
                        minTicks = reader.GetInt64(0);
                        maxTicks = reader.GetInt64(1);
                    }
            }

            var now = IncreasePane(DateTime.UtcNow);
            var minStart = Utils.SelectionContextSymbolDictionary.DisableDatabase(minTicks);
            var maxEnd = Utils.SelectionContextSymbolDictionary.DisableDatabase(maxTicks);

            storedRange = new Seldevel.Common.DateTimeRange(minStart, maxEnd);

            int sessionDbId = -1;

            // When the stored span lies entirely inside the current period, the current period's
            // bounds replace it; the out parameter storedRange still holds the original span.
            if (now.Contains(new Seldevel.Common.DateTimeRange(minStart, maxEnd)))
            {
                minStart = now.Start;
                maxEnd = now.End;
            }

            try
            {
                // A failure while registering in the master database is reported but not rethrown,
                // so the import goes on with sessionDbId still at -1.
                _masterStorage.Database.SaveServer(connection =>
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = ProcessInfo.PublishGroup(ViewTree.PublishGroup(23608), filePath, ViewTree.PublishGroup(23643));
                        command.ExecuteNonQuery();
                        command.CommandText = ViewTree.PublishGroup(121060);
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();

                        // sessionDbId is read after the statements above run, and every later
                        // insert keys on it.
                        sessionDbId = PcitureSettings.PublishGroup(connection);

                        command.CommandText = ViewTree.PublishGroup(121131);
                        command.Parameters.AddWithValue(ViewTree.PublishGroup(26018), (int)(byte)sessionInfo.CollectorMode);
                        command.Parameters.AddWithValue(ViewTree.PublishGroup(51786), (int)sessionInfo.PersistenceMode);
                        command.Parameters.AddWithValue(ViewTree.PublishGroup(51439), (int)sessionInfo.DynamicDnsMode);
                        command.Parameters.AddWithValue(ViewTree.PublishGroup(121863), sessionInfo.OriginalTarget);
                        command.Parameters.AddWithValue(ViewTree.PublishGroup(16559), newSessionId);
                        command.Parameters.AddWithValue(ViewTree.PublishGroup(51470), sessionDbId);
                        command.ExecuteNonQuery();
                        command.Parameters.Clear();

                        // Optional ids are only written when present; a zero hub id counts as
                        // absent.
                        if (!string.IsNullOrEmpty(sessionInfo.MagnetoID))
                        {
                            command.CommandText = ViewTree.PublishGroup(121900);
                            command.Parameters.AddWithValue(ViewTree.PublishGroup(122019), sessionInfo.MagnetoID);
                            command.Parameters.AddWithValue(ViewTree.PublishGroup(51470), sessionDbId);
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }

                        if (!string.IsNullOrEmpty(sessionInfo.SentinelID))
                        {
                            command.CommandText = ViewTree.PublishGroup(122040);
                            command.Parameters.AddWithValue(ViewTree.PublishGroup(122163), sessionInfo.SentinelID);
                            command.Parameters.AddWithValue(ViewTree.PublishGroup(51470), sessionDbId);
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }

                        if (sessionInfo.HubSentinelID != 0L)
                        {
                            command.CommandText = ViewTree.PublishGroup(122186);
                            command.Parameters.AddWithValue(ViewTree.PublishGroup(122322), sessionInfo.HubSentinelID);
                            command.Parameters.AddWithValue(ViewTree.PublishGroup(51470), sessionDbId);
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }

                        if (sessionInfo.HubSessionID != 0L)
                        {
                            command.CommandText = ViewTree.PublishGroup(122351);
                            command.Parameters.AddWithValue(ViewTree.PublishGroup(122483), sessionInfo.HubSessionID);
                            command.Parameters.AddWithValue(ViewTree.PublishGroup(51470), sessionDbId);
                            command.ExecuteNonQuery();
                            command.Parameters.Clear();
                        }

                        command.CommandText = ViewTree.PublishGroup(24889);
                        command.ExecuteNonQuery();
                    }
                });
            }
            catch (Exception exception)
            {
                PublishGroup?.Invoke(exception);
            }

            targetDescription = sessionInfo.TargetDescription;

            var savedSession = new DirectoryType(Path.GetFileName(filePath) ?? "", ViewTree.PublishGroup(12184), false, DirectoryEventArgs.colorInstance)
            {
                SessionID = newSessionId,
                SessionDbID = sessionDbId
            };
            using (var pathLoader = savedSession.UnregisterPlugin())
            {
                pathLoader.AllocateFile = maxEnd;
                pathLoader.NavigateControl = minStart;
            }

            _masterStorage.FreeSelection(new PartitionType
            {
                xr = sessionDbId,
                xs = newSessionId,
                colorInstance = new List<DirectoryType>() { savedSession }
            }, true);
            savedSession.SaveServer(connection =>
            {
                // The source database is copied page by page into the new session file in one step
                // (-1 means all pages); anything other than DONE aborts the import before the
                // rewrite below.
                var backup = raw.sqlite3_backup_init(connection.Handle, ViewTree.PublishGroup(140467), sourceConnection.Handle, ViewTree.PublishGroup(140467));
                if (raw.sqlite3_backup_step(backup, -1) != raw.SQLITE_DONE)
                    throw new Exception(ViewTree.PublishGroup(146584));
                raw.sqlite3_backup_finish(backup);

                // All rewrites of the copied data run in one transaction, so either all of them
                // apply or none do.
                using (var transaction = connection.BeginTransaction())
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = string.Format(ViewTree.PublishGroup(146645), sessionDbId, newSessionId);
                        command.ExecuteNonQuery();
                        command.CommandText = string.Format(ViewTree.PublishGroup(146742), sessionDbId);
                        command.ExecuteNonQuery();
                        command.CommandText = string.Format(ViewTree.PublishGroup(146843), sessionDbId);
                        command.ExecuteNonQuery();
                        command.CommandText = ProcessInfo.PublishGroup(ViewTree.PublishGroup(146916), newSessionId, ViewTree.PublishGroup(147001));
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
            });

            sourceConnection.Close();

            return savedSession;
        }

        internal ToolboxList.ResourceInvoker AttachReference() => _resolutionProvider();

        protected virtual void FreeSelection(bool disposing)
        {
            // Dispose only runs once; later calls return straight away.
            if (_disposed) return;

            if (disposing)
            {
                // The worker is flagged to stop before controllers are released. It checks the
                // flag only after finishing a batch, so a batch in progress completes first.
                _workerCancellation.Cancel();

                foreach (var item in EnableVector)
                    item.Value.AttachReference();

                EnableVector.Clear();

                // The signal is set after cancelling so a worker blocked in Wait wakes up and can
                // see the stop request.
                _cancellationSource.Cancel();
                _pendingSignal.Set();
                _masterStorage?.Dispose();
                _masterStorage = null;

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            _disposed = true;
        }

        /// <summary>
        /// A file of kind nextAddress is always only reported. For other kinds, an SQLite error
        /// code not in the list marks the file to be moved aside; a code in the list is reported
        /// only when its value is true. Non-SQLite exceptions are never reported here.
        /// </summary>
        private void SplitPage(DirectoryType directory, Exception exception)
        {
            if (directory.NavigateControl == DirectoryEventArgs.nextAddress)
            {
                PublishGroup?.Invoke(exception);
                return;
            }

            var extract = false;
            var touch = false;
            if (exception is SqliteException sqliteException)
            {
                extract = !SqliteExceptionCodeWhiteList.TryGetValue(sqliteException.SqliteErrorCode, out touch);
                // When the directory's DisableDatabase flag is set, the file is never moved aside,
                // whatever the error code.
                if (directory.DisableDatabase)
                    extract = false;
            }

            switch (directory.NavigateControl)
            {
                case DirectoryEventArgs.colorInstance:
                {
                    if (extract)
                        ViewLine(directory);

                    break;
                }

                case DirectoryEventArgs.rootNode when extract:
                    NavigateDisk();

                    break;
            }

            if (touch)
                PublishGroup?.Invoke(exception);
        }

        /// <summary>
        /// Every entry in the root whose name contains the master file name is deleted, except the
        /// exact master file; the store is then recreated through SaveServer.
        /// </summary>
        private void NavigateDisk()
        {
            var entries = new DirectoryInfo(nameAvailable)
                .GetFileSystemInfos().Where(entry => entry.Name.Contains(ToolboxList.xu)).ToList();

            if (!Directory.Exists(GenerateEditor))
                Directory.CreateDirectory(GenerateEditor);

            foreach (var entry in entries)
            {
                if (entry.Name.Equals(ToolboxList.xu))
                    File.Move(Path.Combine(nameAvailable, ToolboxList.xu), nameAvailable);
                else
                    File.Delete(entry.FullName);
            }

            ToolboxList.SaveServer(nameAvailable);
        }

        private void ViewLine(DirectoryType directory)
        {
            // Backups are matched as "<name>_*" next to the session file and moved into the
            // corrupt folder.
            var sessionFileName = Path.GetFileNameWithoutExtension(directory.FileName);

            var backupFiles
                = Directory.GetFiles(Path.GetDirectoryName(directory.UncheckPane), BookmarkType.PublishGroup(sessionFileName, "_*"));

            if (!Directory.Exists(GenerateEditor))
                Directory.CreateDirectory(GenerateEditor);

            try
            {
                Utils.DirectoryManagerSymbolDictionary.QuoteDrive<string>(backupFiles,
                    backupFile => File.Move(backupFile, Path.Combine(GenerateEditor, Path.GetFileName(backupFile))));
            }
            catch (Exception)
            {
                // Any failure while moving the backups replaces the original exception, and the
                // session is not relinked.
                throw new Exception("Failed to move backup files");
            }

            var currentDate = IncreasePane(DateTime.UtcNow);

            var pathLoader = directory.UnregisterPlugin();

            try
            {
                // When the damaged file's range check against the current period passes, the
                // session is relinked to its newest earlier file whose start matches; otherwise a
                // fresh entry is made. Both results are only assigned to the local parameter.
                if (RegistryType.PublishGroup(pathLoader.AllocateFile, currentDate.Start))
                {
                    var parentSession = _masterStorage.AddOutline(directory.SessionID, DateTime.MinValue, DateTime.MaxValue, false)
                        .LastOrDefault(candidate => { using (var candidateLoader = candidate.QuoteBookmark()) return FileStack.PublishGroup(candidateLoader.NavigateControl, pathLoader.NavigateControl); });

                    if (!(parentSession is null))
                    {
                        directory = _masterStorage.GenerateEditor(directory.SessionID, parentSession.UncheckPane, false, pathLoader.NavigateControl, false);
                        return;
                    }

                    directory = new DirectoryType(directory.FileName, directory.AllocateFile, true, DirectoryEventArgs.colorInstance);
                }
            }
            finally
            {
                if (!(pathLoader is null))
                    ((IDisposable)pathLoader).Dispose();
            }
        }

        /// <summary>
        /// Background loop. It drains the queue, writes each session's batch in one transaction per
        /// target file, then notifies listeners. Any failure is reported and the loop goes on.
        /// </summary>
        private void AddOutline()
        {
            Utils.TemplateStackSymbolDictionary.PublishGroup(ViewTree.PublishGroup(54716));
            _onStarted?.Invoke();

            List<ProjectTable> cache = new List<ProjectTable>();
            var idleWait = new AutoResetEvent(false);
            while (true)
            {
                try
                {
                    // The reset comes after the wait, so a signal set between the wait and the
                    // reset is still covered, because the drain below runs after the reset.
                    _pendingSignal.Wait();

                    _pendingSignal.Reset();

                    while (_pendingActions.TryDequeue(out var item))
                        cache.Add(item);

                    var newlyPersisted = new List<string>();

                    var sessionGroups = cache.GroupBy(w => w.SessionID);
                    Activator sessionController
                    = null;

                    foreach (var sessionGroup in sessionGroups)
                    {
                        var sessionID = sessionGroup.FirstOrDefault()?.SessionID;
                        // The lookup is skipped when consecutive groups share the controller's id.
                        // A session missing from the map, or a flagged controller, loses its
                        // queued entries because the cache is cleared afterwards.
                        if (sessionController?.SessionID.Equals(sessionID) != true)
                            EnableVector.TryGetValue(sessionID, out sessionController);

                        if (sessionController is null || sessionController.rootNode)
                        {
                            continue;
                        }

                        Dictionary<DirectoryType, List<Action<DirectoryType>>>
                            persistActions = new Dictionary<DirectoryType, List<Action<DirectoryType>>>();

                        foreach (var entry in sessionGroup)
                        {
                            // Entries are bucketed by the file returned for their timestamp, so
                            // writes that span a period boundary go to separate files and
                            // transactions.
                            var info = sessionController.FormatPackage(entry.SessionID, entry.TimeStamp);
                            var persistAction
                                = entry.PersistTraceAction(entry.SessionID);
                            if (!persistActions.ContainsKey(info))
                                persistActions.Add(info, new List<Action<DirectoryType>> { persistAction });
                            else
                                persistActions[info].Add(persistAction);

                            if (entry.NewlyPersisted)
                                newlyPersisted.Add(entry.SessionID);
                        }

                        foreach (var session in persistActions.Keys)
                        {
                            var actions = persistActions[session];

                            session.SaveServer(connection =>
                            {
                                using (var transaction = connection.BeginTransaction())
                                {
                                    foreach (var action in actions)
                                        action(session);

                                    transaction.Commit();
                                }
                            });
                        }

                        // newlyPersisted is created once per pass and never cleared between
                        // groups, so an earlier group's ids are raised again for each later group.
                        foreach (var newSessionId in newlyPersisted)
                        {
                            try
                            {
                                ClearMenuItem?.Invoke(newSessionId);
                            }
                            catch (Exception exception)
                            {
                                PublishGroup.Invoke(exception);
                            }
                        }

                        // This loop runs once per distinct session in the whole cache and calls
                        // the same current controller each time.
                        foreach (var savedSessionId in cache
                            .GroupBy(entry => entry.SessionID).Select(group => group.Key))
                        {
                            try
                            {
                                sessionController.JoinMenuItem();
                            }
                            catch (Exception exception)
                            {
                                PublishGroup.Invoke(exception);
                            }
                        }
                    }

                    cache.Clear();

                    if (_workerCancellation.IsCancellationRequested)

                        break;

                    // Waits 350 ms between passes so writes that arrive close together are
                    // batched; nothing sets this event, so it always times out.
                    idleWait.WaitOne(TimeSpan.FromMilliseconds(350));
                }
                catch (Exception exception)
                {
                    PublishGroup.Invoke(exception);
                }
            }
        }

        /// <summary>
        /// Moves the file into the corrupt folder under a dated .txt name, then reports it through
        /// PublishGroup. Callers never see an exception, including when the move fails.
        /// </summary>
        public void ClearGroup(string filePath)
        {
            try
            {
                if (!Directory.Exists(GenerateEditor))
                    Directory.CreateDirectory(GenerateEditor);

                var file = new FileInfo(filePath);
                var corruptFilePath = Path
                    .Combine(GenerateEditor,
                        XmlFileAttribute.PublishGroup(file.Name, ViewTree.PublishGroup(54813), DateTime.Now.ToString("yyyy-MM-dd"), ".txt"));

                File.Move(file.FullName, corruptFilePath);

                throw new Exception(ProcessInfo.PublishGroup("Session database \"", file.Name, ViewTree.PublishGroup(54918)));
            }
            catch (Exception exception)
            {
                PublishGroup?.Invoke(exception);
            }
        }

        private Action _onStarted;

        private Func<ToolboxList.ResourceInvoker>
            _resolutionProvider;

        private CancellationTokenSource _cancellationSource;
        private CancellationTokenSource _workerCancellation;
        private bool _disposed;
        private ConcurrentQueue<ProjectTable> _pendingActions;
        private ManualResetEventSlim _pendingSignal;

        private StubConverter _legacyStorage;
        private bool _manualWalCheckpointsEnabled;
    }
}
