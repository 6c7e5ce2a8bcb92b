/*
 * SqliteConnection whose command creation, transaction start and Close run under one private lock.
 * While a transaction is open, it returns ProcessStack.colorInstance instead of starting a second
 * one.
 */
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    public class PathEditor : SqliteConnection
    {
        private readonly object colorInstance = new object();

        public PathEditor(string colorInstance)
            : base(colorInstance)
        {
            // Microsoft.Data.Sqlite does not dispose commands when the connection closes, so
            // callers keep ownership of the commands they create.
        }

        public override SqliteCommand CreateCommand()
        {
            lock (colorInstance) return base.CreateCommand();
        }

        public override SqliteTransaction BeginTransaction(System.Data.IsolationLevel isolationLevel)
        {
            lock (colorInstance)
                return (!(Transaction is null)) ? ProcessStack.colorInstance : base.BeginTransaction(isolationLevel);
        }

        public override void Close()
        {
            lock (colorInstance)
            {
                // An open transaction is disposed and the field reset before the base Close runs.
                if (!(Transaction is null))
                {
                    Transaction.Dispose();
                    Transaction = ProcessStack.colorInstance;
                }
                base.Close();
            }
        }

        /// <summary>
        /// Returns the current transaction without taking the lock.
        /// </summary>
        public SqliteTransaction PublishGroup()
        {
            return base.Transaction;
        }
    }
}
