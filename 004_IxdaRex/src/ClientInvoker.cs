namespace IxdaRex
{
    using System;
    using System.IO;
    using System.Threading;

    using CoreLib;

    using Seldevel.Settings;

    /// <summary>
    ///   accessor to SettingController
    /// </summary>
    public class ClientInvoker
    {
        /// <summary>
        ///   DatabaseFilename
        /// </summary>
        private const string DatabaseFilename = "sessions.db";

        /// <summary>
        ///   OldDatabaseFilename
        /// </summary>
        public const string OldDatabaseFilename = "sessions.ppdata";

        /// <summary>
        ///   Name of the database file
        /// </summary>
        public static string DatabaseFile = MemoryConverter.PublishGroup(4143);

        /// storageManager
        private StoreSet storageManager;

        /// <summary>
        ///   Initializes a new instance of the <see cref="ClientInvoker" /> class.
        /// </summary>
        public ClientInvoker()
        {
        }

        /// <summary>
        ///   Gets the storage manager
        /// </summary>
        public StoreSet StorageManager
        {
            get
            {
                return storageManager;
            }

            private set
            {
                storageManager = value;
            }
        }

        /// <summary>
        ///   GetDatabaseFilename
        /// </summary>
        /// <param name="platform">
        /// ProductTargetPlatform
        /// </param>
        /// <param name="flag">
        /// Passed on to the folder lookup
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GetDatabaseFilename(DataPaths.SelectionType platform = DataPaths.SelectionType.Auto, bool flag = false)
        {
            return Path.Combine(DataPaths.GetDataPath(platform, flag), DatabaseFile);
        }

        /// <summary>
        ///   Open/Create new database and update if necessary 
        /// </summary>
        /// <param name="localSettings">
        /// localSettings
        /// </param>
        /// <param name="notifyWarning">
        /// NotifyWarning
        /// </param>
        public void Open(SettingStorage localSettings, Action<Exception> notifyWarning)
        {
            // Move a database file from the previous location when no database exists yet.
            string databaseFilename = GetDatabaseFilename();

            // The older file is moved only when no database exists yet, so a current database is
            // never overwritten.
            if (!File.Exists(databaseFilename))
            {
                // This is the folder GetDatabaseFilename uses with its defaults, so the move only
                // renames the file in place.
                string givenValue = Path.Combine(
                    DataPaths.GetDataPath(DataPaths.SelectionType.Auto, false),
                    "plugins.db");

                if (File.Exists(givenValue))
                {
                    File.Move(givenValue, databaseFilename);
                }
            }

            ServerSettings serverSettings = localSettings.GetServerSettings();

            // The storage period is passed as a delegate, so each evaluation reads
            // serverSettings.FlexStoragePeriod afresh.
            this.StorageManager = StoreScope.DeleteBitmap<SQLitePCL.SQLite3Provider_e_sqlite3>(
                () => serverSettings.FlexStoragePeriod, 
                DataPaths.GetDataPath(DataPaths.SelectionType.Auto, false), 
                serverSettings.FlexMigrationEnabled, 
                null,
                notifyWarning);
        }

        /// <summary>
        /// Rename history file when an incompatibility is detected.
        /// </summary>
        public void BackupIncompatibleDatabase()
        {
            string givenValue = GetDatabaseFilename();

            // The extension is replaced by "db.bak_" and a day_month_year_hhmmss stamp; hh is a
            // 12-hour clock with no AM/PM, and File.Move throws if that name already exists.
            File.Move(givenValue, System.IO.Path.ChangeExtension(givenValue, "db.bak_" + DateTime.Now.ToString("dd_MM_yyyy_hhmmss")));

            File.Delete(givenValue);

            // Checking if the file still exists to avoid threading issues because it hasn't been fully deleted yet.
            while (File.Exists(givenValue))
            {
                // Polls every 100 ms with no timeout, so this call blocks until the file is gone.
                Thread.Sleep(100);
            }
        }
    }
}
