/*
 * Declares six parameters for the command named by PublishGroup. They are an Int32 ID, three
 * strings, an Int32 host ID and an Int64 update number. HostInsert reuses the same keys for all of
 * them except the ID.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    public class PartitionEditor : FormQueue
    {
        public SqliteParameter IDParam { get; set; }
        public SqliteParameter IPParam { get; set; }
        public SqliteParameter DNSParam { get; set; }
        public SqliteParameter DescriptionParam { get; set; }
        public SqliteParameter HostIDParam { get; set; }
        public SqliteParameter UpdateNumber { get; set; }

        protected override string PublishGroup => ViewTree.PublishGroup(36648);

        protected override void NavigateControl()
        {
            IDParam = FindAssistant(ViewTree.PublishGroup(17115), DbType.Int32);
            // The IP, DNS and description values are bound as DbType.String, so they are passed as
            // text.
            IPParam = FindAssistant(ViewTree.PublishGroup(36607), DbType.String);
            DNSParam = FindAssistant(ViewTree.PublishGroup(36614), DbType.String);
            DescriptionParam = FindAssistant(ViewTree.PublishGroup(36623), DbType.String);
            HostIDParam = FindAssistant(ViewTree.PublishGroup(17560), DbType.Int32);
            // The update number is Int64, matching the update-number parameters in ContextHelper
            // and QueueFactory.
            UpdateNumber = FindAssistant(ViewTree.PublishGroup(35836), DbType.Int64);
        }
    }
}
