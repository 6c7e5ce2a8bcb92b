using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal sealed class MethodInvoker
    {
        /// <summary>
        /// Returns null unless the connection is a PathEditor.
        /// </summary>
        internal static PathEditor PublishGroup(SqliteConnection colorInstance) => colorInstance as PathEditor;
    }
}
