/*
 * Runs caller-supplied work against a SQLite database and coordinates access through one
 * reader-writer lock per instance. QuoteDrive takes the shared read lock, so several readers can
 * run at once. NavigateControl and PublishGroup take the exclusive write lock, which waits until
 * all other readers and writers have left. Each call opens a fresh connection from the stored
 * connection string, passes it to the delegate and disposes it before the lock is released.
 */
using System;

namespace CoreLib
{
    /// <summary>
    /// 目录项上下文
    /// </summary>
    public class MenuItemContext : AspectInvoker<Microsoft.Data.Sqlite.SqliteConnection>
    {
        /// <summary>
        /// Shared by every method of this instance. It is created with the default no-recursion
        /// policy, so calling any of these methods again from inside a delegate on the same thread
        /// throws instead of nesting.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim m_locker = new System.Threading.ReaderWriterLockSlim();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectionString"></param>
        public MenuItemContext(string connectionString)
        {
            // Only stored here, so a bad string does not fail until one of the methods builds a
            // connection from it.
            this.connectionString = connectionString;
        }

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        private string connectionString;

        /// <summary>
        /// 执行读取操作
        /// </summary>
        /// <param name="action"></param>
        public void QuoteDrive(Action<Microsoft.Data.Sqlite.SqliteConnection> action, bool invert = false)
        {
            // The lock is entered before the try block, so the finally block only exits a lock
            // that this thread actually holds.
            m_locker.EnterReadLock();
            try
            {
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection(this.connectionString))
                {
                    // The connection is opened and disposed while the lock is held, so no
                    // connection outlives the guarded region.
                    connection.Open();
                    action(connection);
                }
            }
            finally
            {
                m_locker.ExitReadLock();
            }
        }

        /// <summary>
        /// 执行读取操作
        /// </summary>
        /// <param name="func"></param>
        public T QuoteDrive<T>(Func<Microsoft.Data.Sqlite.SqliteConnection, T> func, bool invert = false)
        {
            m_locker.EnterReadLock();
            try
            {
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection(this.connectionString))
                {
                    connection.Open();
                    // The delegate's result is computed first. The using block then disposes the
                    // connection, and the finally block releases the lock, so a connection
                    // captured in the result is already disposed.
                    return func(connection);
                }
            }
            finally
            {
                m_locker.ExitReadLock();
            }
        }

        /// <summary>
        /// 执行写入操作
        /// </summary>
        /// <param name="action"></param>
        public void NavigateControl(Action<Microsoft.Data.Sqlite.SqliteConnection> action, bool invert = false)
        {
            // This call blocks until every reader and writer has left, so writes through this
            // instance run one at a time.
            m_locker.EnterWriteLock();
            try
            {
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection(this.connectionString))
                {
                    connection.Open();
                    action(connection);
                }
            }
            finally
            {
                m_locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// 执行写入操作
        /// </summary>
        /// <param name="action"></param>
        public void PublishGroup(Action<Microsoft.Data.Sqlite.SqliteConnection> action, bool invert = false)
        {
            m_locker.EnterWriteLock();
            try
            {
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection(this.connectionString))
                {
                    connection.Open();
                    action(connection);
                }
            }
            finally
            {
                m_locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// 执行写入操作
        /// </summary>
        /// <param name="func"></param>
        public T PublishGroup<T>(Func<Microsoft.Data.Sqlite.SqliteConnection, T> func, bool invert = false)
        {
            m_locker.EnterWriteLock();
            try
            {
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection(this.connectionString))
                {
                    connection.Open();
                    return func(connection);
                }
            }
            finally
            {
                m_locker.ExitWriteLock();
            }
        }
    }
}
