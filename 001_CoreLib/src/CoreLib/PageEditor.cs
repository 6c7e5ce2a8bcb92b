using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal sealed class PageEditor
    {
        /// <summary>
        /// Direct cast to PathEditor; another connection type throws InvalidCastException.
        /// </summary>
        internal static PathEditor PublishGroup(SqliteConnection colorInstance) => (PathEditor)colorInstance;
    }
}
