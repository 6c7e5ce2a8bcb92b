using Seldevel.Model;

namespace CoreLib
{
    internal sealed class Server
    {
        /// <summary>
        /// Direct cast to ColumnDef; a wrong type throws, and null returns null.
        /// </summary>
        internal static ColumnDef PublishGroup(object colorInstance)
        {
            return (ColumnDef)colorInstance;
        }
    }
}
