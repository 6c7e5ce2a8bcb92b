/*
 * Returns the object as a SqliteException, or null when it is null or any other type; it never
 * throws.
 */
using LocalizationResources;
using System.ComponentModel.DataAnnotations;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal sealed class EditorQueue
    {
        internal static Microsoft.Data.Sqlite.SqliteException PublishGroup(object colorInstance)
        {
            return colorInstance as SqliteException;
        }
    }
}
