/*
 * Keeps, per session id, an ordered list of DirectoryType entries. The constructor fills these
 * lists from the rows of an index database, and FindAssistant adds entries later. Lookup methods
 * pick entries by session and time window and stamp each match through its UnregisterPlugin scope.
 * A background loop, which wakes every 30 seconds, disables the entries not picked recently. The
 * dictionary is guarded by a lock on this object and each session list by a lock on the list
 * itself; where both are held, the dictionary lock is taken first, and connection closes raised by
 * entries run on the thread pool and are tracked so PublishGroup can wait for them.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Common;

namespace CoreLib
{
    public class PaneSet : IDisposable
    {
        /// <summary>
        /// Session id to that session's entries. FindAssistant places each new entry after the last
        /// one that FileStack.PublishGroup accepts against the new entry's start.
        /// </summary>
        private readonly Dictionary<string, PathDictionary> rotations;

        private readonly CancellationToken cancellation;
        private readonly System.Action<DirectoryType, System.Exception> errorHandler;
        private DirectoryType legacyDatabase;
        /// <summary>
        /// Starts signaled, so PublishGroup returns at once when no close is pending.
        /// CloseConnection resets it, and the last close to finish sets it again.
        /// </summary>
        private ManualResetEvent connectionsClosed = new ManualResetEvent(true);
        /// <summary>
        /// Connections whose close is still running. It is also the lock object guarding both this
        /// list and every change to connectionsClosed.
        /// </summary>
        private List<Microsoft.Data.Sqlite.SqliteConnection> closingConnections = new List<SqliteConnection>();

        /// <summary>
        /// The fields are assigned before ReadDatabase because ReadDatabase starts the cleanup
        /// loop, which reads cancellation, and registers entries whose error hooks call
        /// errorHandler.
        /// </summary>
        public PaneSet(DirectoryType indexDatabase, DirectoryType liveDatabase, CancellationToken cancellation, System.Action<DirectoryType, System.Exception> errorHandler)
        {
            this.cancellation = cancellation;
            this.errorHandler = errorHandler;
            rotations = new Dictionary<string, PathDictionary>();
            ReadDatabase(indexDatabase, liveDatabase);
        }

        public DirectoryType LegacyDatabase
        {
            set
            {
                legacyDatabase = value;
            }
            get
            {
                return legacyDatabase;
            }
        }
        /// <summary>
        /// Disables every entry of every session through its UnregisterPlugin scope, then blocks
        /// until each close queued by CloseConnection has finished. The session lists themselves
        /// are left in place.
        /// </summary>
        public void PublishGroup()
        {
            // The backups are released outside this object's lock: a failing write holds its
            // file's lock while its error handler asks this object for the session's backups.
            List<DirectoryType> entries;
            lock (this)
            {
                entries = rotations.Values.SelectMany(item => item).ToList();
            }
            foreach (var it in entries)
            {
                using (var loader = it.UnregisterPlugin())
                {
                    loader.DisableDatabase(false);
                }
            }

            // wait for all background connection closes to complete
            connectionsClosed.WaitOne();
        }
        /// <summary>
        /// Dispose only runs PublishGroup, so it shares that method's blocking wait on pending
        /// connection closes.
        /// </summary>
        public void Dispose()
        {
            PublishGroup();
        }




        /// <summary>
        /// Returns the stored list itself, so callers see later changes to it. An unknown session
        /// gets a fresh empty PathDictionary that is not added to the dictionary.
        /// </summary>
        public PathDictionary QuoteDrive(string sessionId)
        {
            lock (this)
            {
                PathDictionary paths;
                if (!this.rotations.TryGetValue(sessionId, out paths))
                {
                    return new PathDictionary();
                }
                return paths;
            }
        }

        /// <summary>
        /// With no list for the session this returns SelectionToken.colorInstance; otherwise it
        /// returns the first entry whose FindXmlFile is true, or null when there is none.
        /// </summary>
        public DirectoryType NavigateControl(string sessionId)
        {
            lock (this)
            {
                PathDictionary paths;
                this.rotations.TryGetValue(sessionId, out paths);
                if (paths == null)
                {
                    return SelectionToken.colorInstance;
                }
                return paths.Where(m => m.FindXmlFile).FirstOrDefault();
            }
        }

        /// <summary>
        /// Runs a ToolbarTable query for path's SessionDbID on each entry that QuoteBookmark finds
        /// for path's window. An entry becomes the candidate when RegistryType.PublishGroup accepts
        /// the current candidate's start against the returned time. The entry list is evaluated
        /// once before the loop, so the window always comes from the path passed in.
        /// </summary>
        private DirectoryType ResolveEarliest(DirectoryType path)
        {
            foreach (var entry in QuoteBookmark(path.SessionID, path.FindAssistant.Start, path.FindAssistant.End, false))
            {
                DateTime start = entry.ClearIcon(c =>
                {
                    ToolbarTable table = entry.ResolveBitmap<ToolbarTable>(true);
                    table.SessionParam.Value = path.SessionDbID;

                    object result = table.CloseComponent();
                    // A DBNull result maps to DateTime.MaxValue. Other results are read as Int64
                    // and converted with the same helper ReadDatabase uses for stored times.
                    if (result != DBNull.Value)
                        return Utils.SelectionContextSymbolDictionary.DisableDatabase(System.Convert.ToInt64(result));
                    return DateTime.MaxValue;
                });

                if (RegistryType.PublishGroup(path.FindAssistant.Start, start))
                    path = entry;
            }
            return path;
        }

        /// <summary>
        /// Mirrors ResolveEarliest for the end of the window: it runs a ViewManager query, maps
        /// DBNull to DateTime.MinValue, and applies FileStack.PublishGroup to the candidate's end
        /// and the returned time.
        /// </summary>
        private DirectoryType ResolveLatest(DirectoryType path)
        {
            var paths = QuoteBookmark(path.SessionID, path.FindAssistant.Start, path.FindAssistant.End, false);
            if (paths == null)
                return path;

            foreach (var entry in paths)
            {
                DateTime finish = entry.ClearIcon(c =>
                {
                    ViewManager detail = entry.ResolveBitmap<ViewManager>(true);
                    detail.SessionParam.Value = path.SessionDbID;

                    object result = detail.CloseComponent();
                    if (result != DBNull.Value)
                        return Utils.SelectionContextSymbolDictionary.DisableDatabase(System.Convert.ToInt64(result));
                    return DateTime.MinValue;
                });

                if (FileStack.PublishGroup(path.FindAssistant.End, finish))
                    path = entry;
            }
            return path;
        }

        /// <summary>
        /// Returns the session's cached nextAddress, computing it on first use, or null for an
        /// unknown session. To compute it, EmulatorStream.NavigateControl picks an entry keyed by
        /// FindAssistant.Start and ResolveEarliest refines that choice.
        /// </summary>
        public DirectoryType DisableDatabase(string sessionId)
        {
            PathDictionary sessionPath;

            lock (this)
            {
                this.rotations.TryGetValue(sessionId, out sessionPath);
            }
            if (sessionPath == null)
                return null;

            // Both locks stay held during ResolveEarliest. Its nested QuoteBookmark locks this
            // object and the same list again, which does not block because Monitor locks are
            // reentrant on one thread.
            lock (this)
            lock (sessionPath)
                return sessionPath.nextAddress ?? (sessionPath.nextAddress = ResolveEarliest(EmulatorStream.NavigateControl<DirectoryType, DateTime>(sessionPath, m => m.FindAssistant.Start)));
        }

        /// <summary>
        /// Works like DisableDatabase but for the cached colorInstance, using
        /// EmulatorStream.QuoteDrive keyed by FindAssistant.End and then ResolveLatest.
        /// UnregisterPlugin with a time window also overwrites this cached value.
        /// </summary>
        public DirectoryType UncheckPane(string sessionId)
        {
            PathDictionary sessionPath;

            lock (this)
            {
                this.rotations.TryGetValue(sessionId, out sessionPath);
            }
            if (sessionPath == null)
                return null;

            lock (this)
            lock (sessionPath)
                return sessionPath.colorInstance ?? (sessionPath.colorInstance = ResolveLatest(EmulatorStream.QuoteDrive<DirectoryType, DateTime>(sessionPath, m => m.FindAssistant.End)));
        }

        /// <summary>
        /// Returns the session's entries that VectorResolver.PublishGroup accepts against start and
        /// end; entries whose DisableDatabase is false also need an existing file at UncheckPane.
        /// An unknown session, no match or any exception gives ConnectionEventArgs.colorInstance,
        /// and exceptions are written to Trace.
        /// </summary>
        public List<DirectoryType> QuoteBookmark(string sessionId, DateTime start, DateTime end, bool excludeLive = false)
        {
            // One timestamp is taken up front, so every entry matched by this call gets the same
            // QuoteDrive stamp, which the cleanup loop compares against its cutoff.
            DateTime processedTime = DateTime.UtcNow;

            try
            {
                PathDictionary sessionPath;

                lock (this)
                {
                    this.rotations.TryGetValue(sessionId, out sessionPath);
                }
                if (sessionPath == null)
                    return ConnectionEventArgs.colorInstance;

                var paths = new List<DirectoryType>();
                lock (sessionPath)
                {
                    foreach (var entry in sessionPath)
                    {
                        using (var loader = entry.UnregisterPlugin())
                        {
                            bool pathCheck = VectorResolver.PublishGroup(start, loader.AllocateFile) && VectorResolver.PublishGroup(loader.NavigateControl, end);
                            // The file check runs only for entries that already passed the time
                            // check.
                            if (!entry.DisableDatabase && pathCheck)
                                pathCheck = File.Exists(entry.UncheckPane);
                            if (pathCheck)
                            {
                                loader.QuoteDrive = processedTime;
                                paths.Add(entry);
                            }
                        }
                    }

                    if (!paths.Any())
                        return ConnectionEventArgs.colorInstance;
                }

                // This filter runs after stamping, so entries dropped here still count as used for
                // the cleanup loop. If the filter removes everything, the result is an empty list,
                // not ConnectionEventArgs.colorInstance.
                if (excludeLive)
                    paths = paths.Where(m => !m.FindXmlFile).ToList();

                return paths;
            }
            catch (System.Exception x)
            {
                Trace.WriteLine(x.ToString());
            }
            return ConnectionEventArgs.colorInstance;
        }

        /// <summary>
        /// Returns the first entry in list order that MethodEditor.PublishGroup accepts, with the
        /// argument pairs reversed from QuoteBookmark. An unknown session, no match or any
        /// exception gives SelectionToken.colorInstance, and exceptions are swallowed without
        /// logging.
        /// </summary>
        public DirectoryType UnregisterPlugin(string sessionId, DateTime start, DateTime end)
        {
            DateTime processedTime = DateTime.UtcNow;

            try
            {
                PathDictionary sessionPath;

                lock (this)
                {
                    this.rotations.TryGetValue(sessionId, out sessionPath);
                }
                if (sessionPath == null)
                    return SelectionToken.colorInstance;

                DirectoryType path = SelectionToken.colorInstance;
                lock (sessionPath)
                {
                    foreach (var it in sessionPath)
                    {
                        using (var loader = it.UnregisterPlugin())
                        {
                            if (MethodEditor.PublishGroup(start, loader.NavigateControl) && MethodEditor.PublishGroup(loader.AllocateFile, end))
                            {
                                loader.QuoteDrive = processedTime;
                                path = it;
                                // The match also replaces the session's cached colorInstance, so
                                // later UncheckPane calls return this entry instead of computing
                                // one.
                                sessionPath.colorInstance = path;
                                break;
                            }
                        }
                    }
                }
                return path;
            }
            catch (System.Exception) { }

            return SelectionToken.colorInstance;
        }

        /// <summary>
        /// The first entry of a session creates its list. A later entry is skipped when one with an
        /// equal UncheckPane is already listed; otherwise it goes after the last entry whose start
        /// FileStack.PublishGroup accepts, or at the front if none is. For example, in a list of
        /// five where that entry sits at index 2, path goes to index 3; if it sits at index 4, path
        /// is appended.
        /// </summary>
        public void FindAssistant(DirectoryType path, string sessionId)
        {
            // ReadDatabase subscribes CloseConnection before calling here, so this check keeps the
            // handler from being attached twice.
            if (path.colorInstance == null)
                path.colorInstance += CloseConnection;

            PathDictionary sessionPath;
            lock (this)
            {
                if (!this.rotations.TryGetValue(sessionId, out sessionPath) || sessionPath == null)
                {
                    // The error and removal hooks are attached only when path is actually stored,
                    // so a skipped duplicate never triggers RemovePath.
                    path.QuoteDrive += ex => errorHandler(path, ex);
                    path.PublishGroup += () => RemovePath(path);

                    sessionPath = new PathDictionary { path };
                    this.rotations[sessionId] = sessionPath;
                    return;
                }
            }

            DateTimeRange range;
            // The range is read outside both this object's lock and the list lock.
            using (var loader = path.UnregisterPlugin())
            {
                range = loader.FindXmlFile;
            }

            lock (sessionPath)
            {
                if (sessionPath.Any(nextStart => nextStart.UncheckPane.Equals(path.UncheckPane)))
                    return;

                path.QuoteDrive += ex => errorHandler(path, ex);
                path.PublishGroup += () => RemovePath(path);

                if (sessionPath.Any())
                {
                    DirectoryType finishPath = sessionPath.LastOrDefault(m => FileStack.PublishGroup(m.FindAssistant.Start, range.Start));
                    if (finishPath == null)
                        sessionPath.Insert(0, path);
                    else
                    {
                        int index = sessionPath.IndexOf(finishPath);
                        if (index != sessionPath.Count() - 1)
                            sessionPath.Insert(index + 1, path);
                        else
                            sessionPath.Add(path);
                    }
                }
                else
                    sessionPath.Add(path);
            }
        }

        /// <summary>
        /// True when the session has at least one entry with FindXmlFile set; false for an unknown
        /// session.
        /// </summary>
        public bool CloseComponent(string sessionId)
        {
            lock (this)
            {
                PathDictionary matches;

                this.rotations.TryGetValue(sessionId, out matches);
                if (matches == null)
                {
                    return false;
                }
                return matches.Any(M => M.FindXmlFile);
            }
        }

        /// <summary>
        /// Hands an open connection to a thread-pool task that closes and disposes it. Null, closed
        /// or broken connections are ignored.
        /// </summary>
        private void CloseConnection(SqliteConnection connection)
        {
            if (connection == null || connection.State == ConnectionState.Closed || connection.State == ConnectionState.Broken)
                return;

            // The connection is added and the event reset under one lock before the task starts,
            // so a PublishGroup wait that begins after this call cannot see the event still set.
            lock (closingConnections)
            {
                closingConnections.Add(connection);
                connectionsClosed.Reset();
            }

            Task.Run(() =>
            {
                try
                {
                    connection.Close();
                }
                finally
                {
                    // Because this runs in finally, even a Close that throws removes the
                    // connection and, if it was the last one, sets the event so PublishGroup does
                    // not wait forever.
                    lock (closingConnections)
                    {
                        closingConnections.Remove(connection);
                        if (closingConnections.Count == 0)
                            connectionsClosed.Set();
                    }
                }
                connection.Dispose();
            });
        }

        public void SearchBookmark()
        {
            // This locks this instance as the other methods do, and each session list while it is
            // changed.
            lock (this)
            {
                // Entries with FindXmlFile set are removed from every session without
                // DisableDatabase being called on them.
                foreach (PathDictionary i in rotations.Values)
                    lock (i)
                        i.RemoveAll(M => M.FindXmlFile);
            }
        }

        /// <summary>
        /// Does the same removal as SearchBookmark but for one session only; an unknown session is
        /// ignored.
        /// </summary>
        public void IncreasePlugin(string sessionId)
        {
            lock (this)
            {
                if (this.rotations.TryGetValue(sessionId, out PathDictionary sessionPath) && sessionPath != null)
                    lock (sessionPath)
                        sessionPath.RemoveAll(M => M.FindXmlFile);
            }
        }

        /// <summary>
        /// Disables each entry of the session whose FindXmlFile is false, working on a copy, and
        /// then removes those entries from the list.
        /// </summary>
        public void ResolveBitmap(string sessionId)
        {
            lock (this)
            {
                if (this.rotations.TryGetValue(sessionId, out PathDictionary sessionPath) && sessionPath != null)
                    lock (sessionPath)
                    {
                        sessionPath.Where(M => !M.FindXmlFile).ToList().ForEach(M =>
                        {
                            using (var loader = M.UnregisterPlugin())
                            {
                                loader.DisableDatabase(false);
                            }
                        });
                        sessionPath.RemoveAll(M => !M.FindXmlFile);
                    }
            }
        }

        /// <summary>
        /// FindAssistant attaches this to each stored entry's PublishGroup hook. It removes the
        /// entry from its session list under both locks, then disables the entry after those locks
        /// are released.
        /// </summary>
        private void RemovePath(DirectoryType path)
        {
            lock (this)
            {
                if (this.rotations.TryGetValue(path.SessionID, out PathDictionary sessionPath) && sessionPath != null)
                    lock (sessionPath)
                        sessionPath.Remove(path);
            }

            using (var loader = path.UnregisterPlugin())
            {
                loader.DisableDatabase(false);
            }
        }

        /// <summary>
        /// Reads each row as id, label, path name, access time, creation time and session id, and
        /// registers a DirectoryType for it through FindAssistant. The cleanup loop starts only
        /// after every row is loaded.
        /// </summary>
        private void ReadDatabase(DirectoryType indexDatabase, DirectoryType liveDatabase)
        {
            lock (this)
            {
                using (var loader = indexDatabase.QuoteBookmark())
                {
                    using (var read = loader.UnregisterPlugin<WindowEventArgs>(false))
                    {
                        using (var reader = read.DisableDatabase())
                        {
                            while (reader.Read())
                            {
                                int id = reader.GetInt32(0);
                                string label = reader.GetString(1);
                                string pathName = reader.GetString(2);
                                // An empty path name marks a row for the entry built from
                                // liveDatabase rather than one built from a file.
                                bool tree = pathName.Length == 0;
                                string path = Path.Combine(StoreScope.nameAvailable, "Backups", pathName, label);
                                DateTime create = Utils.SelectionContextSymbolDictionary.DisableDatabase(reader.GetInt64(4));
                                DateTime access = Utils.SelectionContextSymbolDictionary.DisableDatabase(reader.GetInt64(3));
                                string sessionID = reader.GetString(5);

                                // Rows of that kind are skipped when no liveDatabase was passed.
                                // Other rows are kept only if their file exists under
                                // StoreScope.nameAvailable, Backups, the path name and the label.
                                if (tree && liveDatabase == null)
                                    continue;

                                if (tree || File.Exists(path))
                                {
                                    DirectoryType session = tree ? liveDatabase.IncreasePlugin(liveDatabase) : new DirectoryType(label, pathName, false, DirectoryEventArgs.colorInstance);
                                    session.colorInstance += CloseConnection;
                                    using (var loader2 = session.UnregisterPlugin())
                                    {
                                        // Times and ids are written before registration, so
                                        // FindAssistant reads the loaded range when placing the
                                        // entry.
                                        loader2.AllocateFile = create;
                                        loader2.NavigateControl = access;
                                        session.SessionDbID = id;
                                        session.SessionID = sessionID;
                                    }
                                    FindAssistant(session, session.SessionID);
                                }
                            }
                        }
                    }
                }
            }
            StartCleanup();
        }

        /// <summary>
        /// Every 30 seconds until cancellation, disables entries whose CloseComponent() is true. An
        /// entry is spared if it has FindXmlFile or DisableDatabase set, or if
        /// RegistryType.PublishGroup accepts its last stamp against the cutoff.
        /// </summary>
        private void StartCleanup()
        {
            async Task CleanupLoop(object state)
            {
                for (; !cancellation.IsCancellationRequested;)
                {
                    // A cancellation during the delay makes Task.Delay throw, so the loop ends
                    // through that exception rather than through its condition.
                    await Task.Delay(TimeSpan.FromSeconds(30), cancellation);

                    // The cutoff is derived from the current UTC time and a one-minute span.
                    var cut = SelectionCollection.PublishGroup(DateTime.UtcNow, TimeSpan.FromMinutes(1));

                    var redundant = new List<DirectoryType>();
                    // Candidates are only collected under the locks; disabling happens after the
                    // locks are released, as in PublishGroup and RemovePath.
                    lock (this)
                    {
                        foreach (var instances in this.rotations.Values)
                            lock (instances)
                                foreach (var instance in instances.Where(M => M.CloseComponent()))
                                    redundant.Add(instance);
                    }
                    foreach (var instance in redundant)
                    {
                        using (var loader = instance.UnregisterPlugin())
                        {
                            if (RegistryType.PublishGroup(loader.QuoteDrive, cut) || instance.FindXmlFile || instance.DisableDatabase)
                                continue;

                            loader.DisableDatabase(false);
                        }
                    }
                }
            }

            Task<Task> task = Task.Factory.StartNew(CleanupLoop, TaskCreationOptions.LongRunning, cancellation);
        }

        /// <summary>
        /// Disables and then removes each entry of the session whose DisableDatabase property is
        /// true; an unknown session is ignored.
        /// </summary>
        public void SaveTextFile(string sessionId)
        {
            lock (this)
            {
                if (this.rotations.TryGetValue(sessionId, out PathDictionary sessionPath) && sessionPath != null)
                    lock (sessionPath)
                    {
                        sessionPath.Where(M => M.DisableDatabase).ToList().ForEach(M =>
                        {
                            using (var loader = M.UnregisterPlugin())
                            {
                                loader.DisableDatabase(false);
                            }
                        });
                        sessionPath.RemoveAll(M => M.DisableDatabase);
                    }
            }
        }
    }
}
