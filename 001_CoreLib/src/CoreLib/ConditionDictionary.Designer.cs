using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal sealed class ConditionDictionary
    {
        internal static SqliteConnection colorInstance;
    }
}
