using System;
using System.Data;

namespace CoreLib
{
    /// <summary>
    /// An async/await capable interface that acts as the single point for invoking methods that access a backend database from
    /// the UI.  Establishes a database connection on the first call and disposes of it after an idle database access timeout.
    /// </summary>
    /// <typeparam name="colorInstance">
    /// Closed System.Data.IDbConnection subtype (e.g. Microsoft.Data.Sqlite.SqliteConnection
    /// or System.Data.SqlClient.SqlConnection)
    /// </typeparam>
    public interface AspectInvoker<out colorInstance> where colorInstance : IDbConnection
    {
        /// <summary>
        /// The second parameter defaults to false; the Action and Func overloads share a name so
        /// callers with and without a result use the same entry point.
        /// </summary>
        void PublishGroup(Action<colorInstance> p0, bool nextAddress = false);
        T0 PublishGroup<T0>(Func<colorInstance, T0> p0, bool nextAddress = false);
        /// <summary>
        /// Same shape as PublishGroup; the covariant out parameter lets a typed invoker stand in
        /// for one over a base connection type.
        /// </summary>
        T0 QuoteDrive<T0>(Func<colorInstance, T0> p0, bool nextAddress = false);
        void QuoteDrive(Action<colorInstance> p0, bool nextAddress = false);
    }
}
