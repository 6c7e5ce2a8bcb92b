using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal sealed class BookmarkQueue
    {
        internal static SqliteDataReader colorInstance;
    }
}
