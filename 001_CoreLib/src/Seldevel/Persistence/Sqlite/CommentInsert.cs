/*
 * A DiskOptions command that declares parameters for inserting a comment: session ID, contents,
 * date, comment ID and update number. Results go through ClearMenuItem, which throws if
 * FindXmlFile reports less than 1.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace Seldevel.Persistence.Sqlite
{
    internal class CommentInsert : CoreLib.DiskOptions
    {
        public SqliteParameter IDParam { get; set; }
        public SqliteParameter CommentIDParam { get; set; }
        public SqliteParameter SessionIDParam { get; set; }
        public SqliteParameter ContentsParam { get; set; }
        public SqliteParameter DateParam { get; set; }
        public SqliteParameter UpdateNumberParam { get; set; }

        protected override string PublishGroup => CoreLib.ViewTree.PublishGroup(36067);

        protected override void NavigateControl()
        {
            // The session ID uses the same lookup key as ToolbarTable and ViewManager, and it is
            // bound as Int32.
            SessionIDParam = FindAssistant(CoreLib.ViewTree.PublishGroup(16559), DbType.Int32);
            ContentsParam = FindAssistant(CoreLib.ViewTree.PublishGroup(35817), DbType.String);
            DateParam = FindAssistant(CoreLib.ViewTree.PublishGroup(35880), DbType.Int64);
            // The comment ID and update number are Int64, matching the parameters of the same
            // names in QueueFactory.
            CommentIDParam = FindAssistant(CoreLib.ViewTree.PublishGroup(35796), DbType.Int64);
            UpdateNumberParam = FindAssistant(CoreLib.ViewTree.PublishGroup(35836), DbType.Int64);
        }
    }
}
