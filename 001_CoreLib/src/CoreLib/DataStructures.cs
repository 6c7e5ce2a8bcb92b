/*
 * Keeps one SQLite connection for a database that lives in a file or in a shared-cache in-memory
 * store, and runs caller delegates against it. The constructor builds the connection, and
 * FormatImage opens or recreates it lazily before each call. ClearIcon, SaveServer and
 * ResolveBitmap run their work inside a GroupList.NavigateControl scope over sqlLock. On failure
 * they report through DeleteVector, retry once through FreeSelection or GenerateEditor, and
 * surface ProcessLayout or AggregateException. Copies made by IncreasePlugin keep a parent and
 * forward every data call to it, and PathLoader wraps the lock scope and forwards to the owner
 * until disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using Seldevel.Common;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    #region Directory

    /// <summary>
    /// Manages file based and in-memory database files.
    /// Access database just by creating and instance of this class.
    /// </summary>
    public partial class DirectoryType
    {
        #region Variables

        /// <summary>
        /// Bare database file name; UncheckPane joins it onto a path, and the in-memory data source
        /// is built from it.
        /// </summary>
        private string filename;
        /// <summary>
        /// Set to true once a retry has ended in ProcessLayout. After that, ClearIcon and
        /// SaveServer neither report nor retry later failures. Nothing in this class sets it back
        /// to false.
        /// </summary>
        private bool exceptionLogged = false;
        /// <summary>
        /// Non-null only for instances made by the copy constructor. Every data call on such a copy
        /// is forwarded here, and SearchBookmark does nothing on it.
        /// </summary>
        private DirectoryType parent;
        /// <summary>
        /// Backing delegate for the PublishGroup event, swapped lock-free by the add and remove
        /// accessors.
        /// </summary>
        private Action ExceptionEvent;
        /// <summary>
        /// Backing delegate for the QuoteDrive event. DeleteVector calls it, or rethrows the error
        /// when it is null.
        /// </summary>
        private Action<Exception> DBExceptionEvent;
        private string sessionid;
        private int sessiondbid;
        private string directory;
        private DateTime lastuse = DateTime.Now;
        /// <summary>
        /// EndTime and StartTime are written only through a PathLoader, and together they form
        /// FindAssistant.
        /// </summary>
        private DateTime expire;
        private DateTime timeZero;
        /// <summary>
        /// The single connection that every delegate receives. It stays null until the constructor
        /// or FormatImage creates it.
        /// </summary>
        private SqliteConnection mydb;
        /// <summary>
        /// Cache of FormQueue instances keyed by typeof(T).ToString(), filled by ResolveBitmap and
        /// emptied by SearchBookmark.
        /// </summary>
        private Dictionary<string, FormQueue> data = new Dictionary<string, FormQueue>();
        /// <summary>
        /// Recursion is allowed, so nested GroupList.NavigateControl scopes on one thread can use
        /// this lock. An example is a PathLoader scope followed by the scope inside ClearIcon.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim sqlLock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Failures collected by the retry helpers, whose loops stop once this list holds maxErrors
        /// entries. It is cleared only after a call whose first attempt succeeds.
        /// </summary>
        private List<Exception> errors = new List<Exception>();
        private object clone = new object();
        /// <summary>
        /// When set, SearchBookmark hands the connection to this callback instead of closing and
        /// disposing it.
        /// </summary>
        internal ServerService colorInstance;

        internal delegate void ServerService(SqliteConnection connection);

        /// <summary>
        /// The handler SaveTextFile attached most recently, kept so the next call can detach it.
        /// </summary>
        private StateChangeEventHandler stateChangeHandler;

        private DirectoryEventArgs directoryType;

        #endregion Variables


        #region Constructors

        /// <summary>
        /// Sets only the kind. Filename and directory stay null, and no connection is built.
        /// </summary>
        [Obsolete]
        public DirectoryType()
        {
            _type = DirectoryEventArgs.colorInstance;
        }

        /// <summary>
        /// Make a file based or in-memory database.
        /// </summary>
        /// <param name="fileName">File name of the new database will be named. Example.... PublicAds.db</param>
        /// <param name="directoryName">The directory that holds the database, or memory for an in-memory database.</param>
        /// <param name="connect">Connects to the database right away.</param>
        /// <param name="type">The kind of database you are creating.</param>
        public DirectoryType(string fileName, string directoryName, bool connect, DirectoryEventArgs type)
        {
            this.filename = fileName;
            this.directory = directoryName;
            this._type = type;

            // Without connect the connection stays null. A file database then gets one from
            // FormatImage on first use, while an in-memory one never does, because FormatImage
            // returns false for "memory".
            if (connect)
            {
                // Only the colorInstance kind counts as creating. This decides whether the
                // in-memory database is opened and set up, and it is passed to ListDevice for file
                // databases.
                var create = this._type == DirectoryEventArgs.colorInstance;

                // The comparison ignores case, the same test DisableDatabase uses, so "Memory"
                // also selects an in-memory database.
                if (directoryName.ToLower() == "memory")
                {

                    // With shared cache, SQLite lets every connection in the process that opens
                    // the same in-memory data source name see one database. That database lasts
                    // while at least one such connection is open.
                    var mySettings = new SqliteConnectionStringBuilder
                    {
                        DataSource = BookmarkType.PublishGroup(ViewTree.PublishGroup(12402), this.filename),
                        Mode = SqliteOpenMode.Memory,
                        Cache = SqliteCacheMode.Shared,
                    };

                    _connection = new SqliteConnection(mySettings.ConnectionString);

                    // Only a creating instance opens the connection here and runs the four
                    // Activator setup calls in this order. Other kinds are left closed until
                    // FormatImage opens them.
                    if (create)
                    {
                        _connection.Open();
                        Activator.EnableReference(_connection);
                        Activator.FindPartition(_connection);
                        Activator.UpdateBuilder(_connection);
                        Activator.ListVector(_connection);
                    }
                }
                else
                    _connection = StoreScope.ListDevice(UncheckPane, create);

                // Opens the connection and stamps LastUseTime. The result is ignored, so a failed
                // open does not stop construction.
                FormatImage(DateTime.UtcNow);
            }
        }

        // Copy Constructor
        private DirectoryType(DirectoryType source)
        {
            // Copies the settings but not the connection. Setting parent makes every data call on
            // the copy go to the source.
            this.parent = source;
            this._type = source._type;
            this.filename = source.filename;
            this.directory = source.directory;
        }

        #endregion

        #region Private & Internal Properties

        public DirectoryEventArgs NavigateControl
        {
            get { return _type; }
        }

        private bool ClearMenuItem
        {
            get { return _type == DirectoryEventArgs.rootNode || _type == DirectoryEventArgs.colorInstance; }
        }

        private StateChangeEventHandler _StateChangeEventHandler { get { return this.stateChangeHandler; } set { this.stateChangeHandler = value; } }

        private DirectoryEventArgs _type { get { return this.directoryType; } set { this.directoryType = value; } }

        #endregion

        #region Events                

        /// <summary>
        /// Subscriptions use a compare-and-swap loop rather than a lock. The loop reads the current
        /// list, builds the combined one, and stores it only if no other thread changed the field
        /// meanwhile; otherwise it retries.
        /// </summary>
        public event Action PublishGroup
        {
            add
            {
                Action currentHandler;
                Action newHandler;

                do
                {
                    currentHandler = this.ExceptionEvent;

                    newHandler = (Action)System.Delegate.Combine(currentHandler, value);
                }
                // CompareExchange returns the value it found. If that differs from currentHandler,
                // another thread won the race and the loop rebuilds from the new list.
                while (currentHandler !=
                    Interlocked.CompareExchange(ref ExceptionEvent,
                    newHandler, currentHandler));
            }

            remove
            {
                Action currentHandler;
                Action newHandler;

                do
                {
                    currentHandler = this.ExceptionEvent;

                    // Removing a handler that is not subscribed leaves the list as it was.
                    // Removing the last one leaves the field null.
                    newHandler = (Action)System.Delegate.Remove(currentHandler, value);
                }
                while (currentHandler !=
                    Interlocked.CompareExchange(ref ExceptionEvent,
                    newHandler, currentHandler));
            }
        }


        /// <summary>
        /// Raised when a call on the sql connection throws.
        /// If no handler is attached the exception is thrown instead.
        /// </summary>
        public event Action<Exception> QuoteDrive
        {
            add
            {
                Action<Exception> currentHandler;
                Action<Exception> newHandler;

                do
                {
                    currentHandler = this.DBExceptionEvent;

                    // Same compare-and-swap pattern as PublishGroup. Whether this field is null
                    // decides in DeleteVector if a failure is rethrown or handed to subscribers.
                    newHandler = (Action<Exception>)System.Delegate.Combine(currentHandler, value);
                }
                while (currentHandler !=
                    Interlocked.CompareExchange(ref DBExceptionEvent,
                    newHandler, currentHandler));
            }

            remove
            {
                Action<Exception> currentHandler;
                Action<Exception> newHandler;

                do
                {
                    currentHandler = this.DBExceptionEvent;

                    newHandler = (Action<Exception>)System.Delegate.Remove(currentHandler, value);
                }
                while (currentHandler !=
                    Interlocked.CompareExchange(ref DBExceptionEvent,
                    newHandler, currentHandler));
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Directory of the database.
        /// </summary>
        public string AllocateFile
        {
            get { return directory; }
            // Changing the directory does not touch an existing connection; it only changes what
            // UncheckPane and DisableDatabase compute next.
            set { if (directory != value) directory = value; }
        }

        /// <summary>
        /// Name of your database. Something like PublicAds.db
        /// </summary>
        public string FileName
        {
            get { return filename; }
            set { filename = value; }
        }

        /// <summary>
        /// This is to see if this database is a session based database
        /// </summary>
        public bool FindXmlFile
        {
            // True only for the nextAddress kind.
            get { return (this._type == DirectoryEventArgs.nextAddress); }
        }

        /// <summary>
        /// True when the database lives in memory.
        /// </summary>
        public bool DisableDatabase
        {
            // FormatImage uses this to avoid building a file connection for an in-memory database.
            get { return directory.ToLower() == "memory"; }
        }

        /// <summary>
        /// Time the database was last used.
        /// </summary>
        private DateTime LastUseTime
        {
            get { return lastuse; }
            set { lastuse = value; }
        }

        /// <summary>
        /// Gets the filelocation for the database. Do not use thise, but is here if you need it.
        /// </summary>
        public string UncheckPane
        {
            get
            {
                // Only the colorInstance kind puts the directory into the path. For filename
                // "PublicAds.db" and directory "Ads" that gives nameAvailable, then the
                // ViewTree.PublishGroup(12197) segment, then "Ads", then "PublicAds.db". Other
                // kinds give nameAvailable plus "PublicAds.db", with the directory ignored.
                if (this._type != DirectoryEventArgs.colorInstance)
                    return Path.Combine(StoreScope.nameAvailable, this.filename);
                else
                    return Path.Combine(StoreScope.nameAvailable, ViewTree.PublishGroup(12197), this.directory, this.filename);
            }
        }

        /// <summary>
        /// Your session id if it is applied.
        /// </summary>
        public int SessionDbID
        {
            get { return this.sessiondbid; }
            set { this.sessiondbid = value; }
        }

        /// <summary>
        /// A place to hold your session id, incase you need it.
        /// </summary>
        public string SessionID
        {
            get { return this.sessionid; }
            set { this.sessionid = value; }
        }

        /// <summary>
        /// Returns an accessor that holds the database lock until it is disposed.
        /// </summary>
        /// <returns></returns>
        public PathLoader QuoteBookmark()
        {
            // The returned PathLoader keeps its lock scope until Dispose, so callers should wrap
            // it in a using block.
            return new PathLoader(this, /*writeFlag:*/ true);
        }

        /// <summary>
        /// Returns an accessor that holds the database lock until it is disposed.
        /// </summary>
        /// <returns></returns>
        public PathLoader UnregisterPlugin()
        {
            return new PathLoader(this, /*writeFlag:*/ true);
        }

        private DateTime StartTime
        {
            get { return timeZero; }
            set { timeZero = value; }
        }

        private DateTime EndTime
        {
            get { return expire; }
            set { expire = value; }
        }

        /// <summary>
        /// Builds a new range on every read from the StartTime and EndTime fields.
        /// </summary>
        public DateTimeRange FindAssistant
        {
            get { return new DateTimeRange(StartTime, EndTime); }
        }

        private SqliteConnection _connection
        {
            get { return mydb; }
            set { mydb = value; }
        }

        #endregion

        #region Private Methods

        #region Connections

        /// <summary>
        /// Acts only on the root instance. The FormQueue cache is emptied first, so no cached
        /// instance keeps the old connection. The connection is closed and disposed when forceClose
        /// is set or no colorInstance callback exists; otherwise it is handed to the callback still
        /// open. In both cases the field is then replaced by ConditionDictionary.colorInstance.
        /// </summary>
        private void SearchBookmark(bool forceClose = false)
        {
            if (parent == null)
            {
                this.data.Clear();
                if (forceClose || this.colorInstance == null)
                {
                    if (_connection != null)
                        _connection.Close();
                    _connection?.Dispose();
                }
                else
                {
                    this.colorInstance(_connection);
                }
                _connection = ConditionDictionary.colorInstance;
            }
        }

        /// <summary>
        /// Ignores this instance and returns a copy of source whose parent is source.
        /// </summary>
        public DirectoryType IncreasePlugin(DirectoryType source)
        {
            return new DirectoryType(source);
        }

        #endregion

        /// <summary>
        /// Returns the cached FormQueue of type T, or creates one bound to the connection. The
        /// connection flag passed to AllocateFile is true for the rootNode and nextAddress kinds.
        /// CreateInstance&lt;T&gt; needs a public parameterless constructor on T and throws at
        /// runtime otherwise. A cache hit is refreshed through UnregisterPlugin only when
        /// MethodInvoker.PublishGroup finds something on the connection.
        /// </summary>
        public T ResolveBitmap<T>(bool useCache = true) where T : FormQueue
        {
            if (parent != null)
            {
                return parent.ResolveBitmap<T>(useCache);
            }

            // When the connection cannot be used, a missing file gives the "not found" message and
            // an existing one gives "in use".
            if (!FormatImage(DateTime.UtcNow))
            {
                // If still not exists throw error
                if (!File.Exists(UncheckPane))
                    throw new System.Exception("QuoteDrive<" + typeof(T) + ">() Database file not found. "  + UncheckPane );
                else
                    throw new System.Exception("QuoteDrive<" + typeof(T) + ">() Database in use. " + UncheckPane);
            }


            this.LastUseTime = DateTime.UtcNow;

            FormQueue instance;
            using (GroupList.NavigateControl(this.sqlLock))
            {
                if (!useCache || !data.TryGetValue(typeof(T).ToString(), out instance))
                {
                    instance = (FormQueue)System.Activator.CreateInstance<T>();
                    instance.AllocateFile(this._connection, NavigateControl == DirectoryEventArgs.rootNode || NavigateControl == DirectoryEventArgs.nextAddress);
                    // With useCache false the new instance is returned but not stored, so a cached
                    // instance of T stays in place.
                    if (useCache) data[typeof(T).ToString()] = instance;
                }
                else
                {
                    if (MethodInvoker.PublishGroup(this._connection) != null)
                        instance.UnregisterPlugin(PageEditor.PublishGroup(_connection).PublishGroup());
                }
                return (T)instance;
            }
        }

        /// <summary>
        /// Runs the action on the root connection. When FormatImage fails, the method returns
        /// without running it and gives no signal.
        /// </summary>
        public void ClearIcon(Action<SqliteConnection> action)
        {
            if (parent != null)
            {
                parent.ClearIcon(action);
                return;
            }

            Exception error = null;

            bool ready = FormatImage(DateTime.UtcNow);
            if (!ready)
                return;

            // LOW LEVEL (DISK) ABSTRACTION BEGIN //
            using (GroupList.NavigateControl(this.sqlLock))
            {
                try
                {
                    action(this._connection);
                }
                catch (System.Exception ex)
                {
                    error = ex;
                }
            }

            // Failures are handled in a second lock scope. With no QuoteDrive subscriber,
            // DeleteVector rethrows at once and no retry runs. With one, FreeSelection retries
            // once; if that fails, its ProcessLayout is caught, exceptionLogged is set and the
            // first error is reported again. The subscriber thus sees the first error, the retry
            // error, then the first error again. An AggregateException from the retry is not
            // caught here.
            if (error != null)
            {
                using (GroupList.NavigateControl(this.sqlLock))
                {
                    if (!exceptionLogged)
                    {
                        try
                        {
                            DeleteVector(error);
                            this.FreeSelection(action, 3);
                        }
                        catch (ProcessLayout)
                        {
                            exceptionLogged = true;
                            DeleteVector(error);
                        }
                    }

                }
            }
            else
            {
                // A clean first attempt empties the error list, so the next failure starts
                // counting from zero.
                errors.Clear();
            }

        }

        /// <summary>
        /// Readies the connection for use at the given time: a file database without a connection
        /// gets one if its file exists, a closed connection is opened. False when the database
        /// can't be used now.
        /// </summary>
        private bool FormatImage(DateTime now)
        {
            // Only a file database whose file exists gets a new connection. Only SqliteException
            // from Open becomes false; other exceptions propagate. LastUseTime moves only on
            // success.
            if (_connection == null)
            {
                if (DisableDatabase || !File.Exists(UncheckPane))
                    return false;
                _connection = StoreScope.ListDevice(UncheckPane);
            }
            try
            {
                if (_connection.State != ConnectionState.Open)
                    _connection.Open();
            }
            catch (SqliteException)
            {
                return false;
            }
            LastUseTime = now;
            return true;
        }

        /// <summary>
        /// True while this database holds a connection that can be released.
        /// </summary>
        public bool CloseComponent() => parent == null && _connection != null;

        /// <summary>
        /// Central failure reporting: subscribers of QuoteDrive get the exception, and without any
        /// the exception is thrown from here.
        /// </summary>
        private void DeleteVector(Exception error)
        {
            if (DBExceptionEvent != null)
                DBExceptionEvent(error);
            else
                throw error;
        }

        /// <summary>
        /// Same flow as ClearIcon(Action), but returns the function's value. It returns default(T)
        /// when the connection is not ready or when a reported failure is absorbed. A successful
        /// retry's value is passed back through GenerateEditor.
        /// </summary>
        public T ClearIcon<T>(Func<SqliteConnection, T> func)
        {
            if (parent != null)
            {
                return parent.ClearIcon(func);
            }

            Exception error = null;

            bool ready = FormatImage(DateTime.UtcNow);
            if (!ready)
                return default(T);

            // LOW LEVEL (DISK) ABSTRACTION BEGIN //
            using (GroupList.NavigateControl(this.sqlLock))
            {
                try
                {
                    return func(this._connection);
                }
                catch (System.Exception ex)
                {
                    error = ex;
                }
            }

            if (error != null)
            {
                using (GroupList.NavigateControl(this.sqlLock))
                {
                    if (!exceptionLogged)
                    {
                        try
                        {
                            DeleteVector(error);
                            return GenerateEditor(func, 3);

                        }
                        catch (ProcessLayout)
                        {
                            exceptionLogged = true;
                            DeleteVector(error);
                        }
                    }

                }
            }
            else
            {
                errors.Clear();
            }

            return default(T);
        }

        /// <summary>
        /// Follows the same steps as ClearIcon(Action): forward to parent, ready the connection,
        /// run under the lock, then report and retry once on failure.
        /// </summary>
        public void SaveServer(Action<SqliteConnection> action)
        {
            if (parent != null)
            {
                parent.SaveServer(action);
                return;
            }

            Exception error = null;

            bool ready = FormatImage(DateTime.UtcNow);
            if (!ready)
                return;

            // LOW LEVEL (DISK) ABSTRACTION BEGIN //
            using (GroupList.NavigateControl(this.sqlLock))
            {
                try
                {
                    action(this._connection);
                }
                catch (System.Exception ex)
                {
                    error = ex;
                }
            }

            if (error != null)
            {
                using (GroupList.NavigateControl(this.sqlLock))
                {
                    if (!exceptionLogged)
                    {
                        try
                        {
                            DeleteVector(error);
                            this.FreeSelection(action, 3);
                        }
                        catch (ProcessLayout)
                        {
                            exceptionLogged = true;
                            DeleteVector(error);
                        }
                    }

                }
            }
            else
            {
                errors.Clear();
            }
        }

        /// <summary>
        /// Follows the same steps as ClearIcon(Func), returning the function's value, or default(T)
        /// when it is not ready or a failure is absorbed.
        /// </summary>
        public T SaveServer<T>(Func<SqliteConnection, T> func)
        {
            if (parent != null)
            {
                return parent.SaveServer(func);
            }


            Exception error = null;

            bool ready = FormatImage(DateTime.UtcNow);
            if (!ready)
                return default(T);

            // LOW LEVEL (DISK) ABSTRACTION BEGIN //
            using (GroupList.NavigateControl(this.sqlLock))
            {
                try
                {
                    return func(this._connection);
                }
                catch (System.Exception ex)
                {
                    error = ex;
                }
            }

            if (error != null)
            {
                using (GroupList.NavigateControl(this.sqlLock))
                {
                    if (!exceptionLogged)
                    {
                        try
                        {
                            DeleteVector(error);
                            return GenerateEditor(func, 3);

                        }
                        catch (ProcessLayout)
                        {
                            exceptionLogged = true;
                            DeleteVector(error);
                        }
                    }

                }
            }
            else
            {
                errors.Clear();
            }

            return default(T);
        }

        /// <summary>
        /// Detaches the previously remembered handler from the current connection before attaching
        /// the new one, so at most one handler from this method stays subscribed to it. It
        /// subscribes whatever _connection holds after FormatImage, whatever that call returned.
        /// </summary>
        public void SaveTextFile(StateChangeEventHandler handler)
        {
            bool ready = FormatImage(DateTime.UtcNow);

            if (_StateChangeEventHandler != null)
            {
                this._connection.StateChange -= _StateChangeEventHandler;
            }

            _connection.StateChange += handler;
            _StateChangeEventHandler = handler;
        }

        #region Common Overrides

        public override string ToString()
        {
            string format = "Filename:{0} StartTime:{1} EndTime:{2} SessionId: {3}";
            // Shows the file path, the time range and SessionDbID; SessionID is not included.
            return string.Format(format, UncheckPane, StartTime, EndTime, this.SessionDbID);
        }

        #endregion

        /// <summary>
        /// Each call runs the action at most once, because the catch always breaks. A failure is
        /// reported through DeleteVector first. If that same exception object is already in the
        /// list, an AggregateException of the list is thrown. When the list already holds maxErrors
        /// entries, for example 3 of 3, the action is not run and ProcessLayout is thrown straight
        /// away.
        /// </summary>
        private void FreeSelection(Action<SqliteConnection> action, int maxErrors = 3)
        {

            bool succeeded = false;
            while (!succeeded && errors.Count < maxErrors)
            {
                try
                {
                    action(this._connection);
                    succeeded = true;
                }
                catch (System.Exception ex)
                {
                    DeleteVector(ex);

                    if (errors.Contains(ex))
                        throw new AggregateException(errors);

                    errors.Add(ex);

                    break;
                }
            }

            // Every failed attempt ends here, so callers always get a ProcessLayout holding
            // all kept errors.
            if (!succeeded)
                throw new ProcessLayout(errors);
        }

        /// <summary>
        /// Runs the function again and collects the error if it fails.
        /// You can return anything from this function.
        /// </summary>
        private T GenerateEditor<T>(Func<SqliteConnection, T> func, int maxErrors = 3)
        {
            // Same single-attempt logic as FreeSelection, but returns the function's value on
            // success. Every other path ends in ProcessLayout, or in AggregateException for a
            // repeated exception object.
            while (errors.Count < maxErrors)
            {
                try
                {
                    return func(this._connection);
                }
                catch (System.Exception ex)
                {
                    DeleteVector(ex);

                    if (errors.Contains(ex))
                        throw new AggregateException(errors);

                    errors.Add(ex);

                    break;
                }
            }

            throw new ProcessLayout(errors);

        }

        #endregion // Private Methods

        #region Nested types

        /// <summary>
        /// Holds the database lock and passes calls through to the database until disposed.
        /// </summary>
        public class PathLoader : IDisposable
        {
            /// <summary>
            /// The instance calls are forwarded to, and the lock scope taken at construction.
            /// </summary>
            private DirectoryType owner;
            private IDisposable myLock;
            private bool disposed = false;

            /// <summary>
            /// Takes the GroupList.NavigateControl scope over the owner's sqlLock at once and keeps
            /// it in myLock until disposal.
            /// </summary>
            internal PathLoader(DirectoryType owner, bool writeAccess)
            {
                this.owner = owner;
                if (writeAccess)
                    myLock = GroupList.NavigateControl(this.owner.sqlLock);
                else
                    myLock = GroupList.NavigateControl(this.owner.sqlLock);
            }

            /// <summary>
            /// These properties read and write the owner's private timestamps directly, so changes
            /// are seen by the owner and by any other PathLoader on it.
            /// </summary>
            public DateTime QuoteDrive
            {
                get { return owner.LastUseTime; }
                set { owner.LastUseTime = value; }
            }

            public DateTime NavigateControl
            {
                get { return owner.StartTime; }
                set { owner.StartTime = value; }
            }

            public DateTime AllocateFile
            {
                get { return owner.EndTime; }
                set { owner.EndTime = value; }
            }

            public DateTimeRange FindXmlFile
            {
                get { return owner.FindAssistant; }
            }

            /// <summary>
            /// Releases the owner's connection through SearchBookmark, which does nothing when the
            /// owner is a copy.
            /// </summary>
            public void DisableDatabase(bool forceClose = false)
            {
                owner.SearchBookmark(forceClose);
            }

            public void UncheckPane(Action<SqliteConnection> action)
            {
                owner.ClearIcon(action);
            }

            public T UncheckPane<T>(Func<SqliteConnection, T> func)
            {
                return owner.ClearIcon(func);
            }

            public void QuoteBookmark(Action<SqliteConnection> action)
            {
                owner.SaveServer(action);
            }

            public T QuoteBookmark<T>(Func<SqliteConnection, T> func)
            {
                return owner.SaveServer(func);
            }

            public T UnregisterPlugin<T>(bool useCache = true) where T : FormQueue
            {
                return owner.ResolveBitmap<T>(useCache);
            }

            /// <summary>
            /// The disposed flag makes repeated Dispose calls do nothing. The lock scope is
            /// released first, then both fields are replaced. No finalizer is declared, so the
            /// scope is released only through Dispose.
            /// </summary>
            protected virtual void PublishGroup(bool disposing)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        myLock?.Dispose();
                        myLock = AspectDesigner.colorInstance;
                        owner = SelectionToken.colorInstance;
                    }

                    disposed = true;
                }
            }

            #region IDisposable Members

            public void Dispose()
            {
                PublishGroup(true);
            }

            #endregion
        }

        #endregion Nested Types
    }

    /// <summary>
    /// Thrown by the retry helpers when a retry does not succeed.
    /// </summary>
    public class ProcessLayout : Exception
    {

        private readonly System.Collections.Generic.List<System.Exception> errors;

        public ProcessLayout(System.Collections.Generic.List<System.Exception> errors)
        {
            // Keeps a reference to the list it is given. The retry helpers pass the
            // DirectoryType's own errors list, so later additions or a Clear on that instance show
            // through here.
            this.errors = errors;
        }
    }

    /// <summary>
    /// A list of DirectoryType instances with two extra public slots; the empty constructor adds no
    /// entries.
    /// </summary>
    public class PathDictionary : System.Collections.Generic.List<DirectoryType>
    {
        public DirectoryType colorInstance;

        public DirectoryType nextAddress;

        /// <summary>
        /// A place where you can store you your sessions
        /// </summary>
        public PathDictionary()
        { }
    }

    #endregion 
}
