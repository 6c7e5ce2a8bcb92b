using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.IO;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    public partial class ControlInvoker
    {
        public static BlockingCollection<string> aap = new BlockingCollection<string>();
        static object aaq = new object();

        /// <summary>
        /// Returns true when the file doesn't exist, and false when it can't be read, with the
        /// error logged and passed to nextAddress if given.
        /// </summary>
        public bool PublishGroup<colorInstance>(string a, DomainInvoker nextAddress = null) where colorInstance : SQLitePCL.ISQLite3Provider, new()
        {
            if (!File.Exists(a))
                return true;
            StoreScope.GenerateServer = new colorInstance();
            var bm = false;
            try
            {
                using (var bn = StoreScope.ListDevice(a, false))
                {
                    using (var bi = bn.CreateCommand())
                    {
                        bn.Open();
                        bi.CommandText = "PRAGMA user_version;";
                        using (var bs = bi.ExecuteReader())
                        {
                            if (bs.Read() && PathCollection.PublishGroup((bs.GetString(0)), "0.0.2"))
                            {
                                bm = true;
                            }
                        }
                    }
                }
            }
            catch (Exception bb)
            {
                Console.WriteLine(System.String.Format("[E]|MacAddressDb|PublishGroup({0})", bb.Message));

                if (nextAddress != null)
                    nextAddress(bb);
            }

            return bm;
        }

        private void QuoteDrive()
        {
            // LongRunning asks for a dedicated thread, since GetConsumingEnumerable blocks while
            // it waits for paths.
            ControlInvoker.colorInstance = Task.Factory.StartNew(DisableDatabase, TaskCreationOptions.LongRunning);
        }

        internal static void AllocateFile(String colorInstance)
        {
            ControlInvoker aam = new ControlInvoker();

            // Skips a path still waiting in the queue; one the loader has taken has left it and
            // can be queued again.
            if (!ControlInvoker.aap.Contains(colorInstance)) {
                ControlInvoker.aap.Add(colorInstance);
            }
            aam.FindXmlFile(colorInstance);
        }

        private void FindXmlFile(string colorInstance)
        {
            if (!File.Exists(colorInstance))
                return;

            // The loader starts only while the static task field is null; after that, new paths
            // are just queued.
            if (ControlInvoker.colorInstance == null)
                QuoteDrive();
        }

        private void DisableDatabase()
        {
            NavigateControl();
        }

        /// <summary>
        /// The loader loop: compacts each queued session file, one at a time, for the life of the
        /// process. A file that can't be opened or compacted is left as it is.
        /// </summary>
        private void NavigateControl()
        {
            foreach (var file in ControlInvoker.aap.GetConsumingEnumerable())
            {
                // aaq is held for each file's VACUUM, so two loaders would not compact at the same
                // time.
                lock (ControlInvoker.aaq)
                {
                    try
                    {
                        using (var connection = StoreScope.ListDevice(file, false))
                        using (var command = connection.CreateCommand())
                        {
                            connection.Open();
                            command.CommandText = "VACUUM;";
                            command.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(System.String.Format("[E]|MacAddressDb|NavigateControl({0})", ex.Message));
                    }
                }
            }
        }

        private static Task colorInstance = ActivatorInfo.colorInstance;
    }
}
