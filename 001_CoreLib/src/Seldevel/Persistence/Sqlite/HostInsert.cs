/*
 * A DiskOptions command that declares host parameters: three strings, an Int32 host ID and an
 * Int64 update number. It uses the same lookup keys as PartitionEditor but has no ID parameter.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace Seldevel.Persistence.Sqlite
{
    public class HostInsert : CoreLib.DiskOptions
    {
        public SqliteParameter IPParam { get; set; }
        public SqliteParameter DNSParam { get; set; }
        public SqliteParameter DescriptionParam { get; set; }
        public SqliteParameter HostIDParam { get; set; }
        public SqliteParameter UpdateNumber { get; set; }

        protected override string PublishGroup => CoreLib.ViewTree.PublishGroup(36345);

        protected override void NavigateControl()
        {
            // The IP, DNS and description values are bound as strings. The order of these calls
            // sets only which property receives each parameter.
            IPParam = FindAssistant(CoreLib.ViewTree.PublishGroup(36607), DbType.String);
            DNSParam = FindAssistant(CoreLib.ViewTree.PublishGroup(36614), DbType.String);
            DescriptionParam = FindAssistant(CoreLib.ViewTree.PublishGroup(36623), DbType.String);
            HostIDParam = FindAssistant(CoreLib.ViewTree.PublishGroup(17560), DbType.Int32);
            UpdateNumber = FindAssistant(CoreLib.ViewTree.PublishGroup(35836), DbType.Int64);
        }
    }
}
