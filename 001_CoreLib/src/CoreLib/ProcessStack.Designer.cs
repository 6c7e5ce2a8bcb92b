using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal sealed class ProcessStack
    {
        internal static SqliteTransaction colorInstance;
    }
}
