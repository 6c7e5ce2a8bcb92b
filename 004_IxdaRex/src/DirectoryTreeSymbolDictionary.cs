/*
 * Casts an object directly to SqliteException; other exception types throw InvalidCastException.
 */
using Microsoft.Data.Sqlite;

namespace IxdaRex
{
    internal sealed class DirectoryTreeSymbolDictionary
    {
        internal static SqliteException PublishGroup(object colorInstance)
        {
            return (SqliteException)colorInstance;
        }
    }
}
