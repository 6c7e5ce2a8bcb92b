/*
 * Declares six parameters for the command named by PublishGroup. They are an Int32 ID, an Int64
 * comment ID, string contents, an Int64 update number, an Int32 deleted value and an Int64 date.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal class QueueFactory : FormQueue
    {
        public SqliteParameter IDParam { get; set; }
        public SqliteParameter CommentIDParam { get; set; }
        public SqliteParameter ContentsParam { get; set; }
        public SqliteParameter UpdateNumberParam { get; set; }
        public SqliteParameter DeletedParam { get; set; }
        public SqliteParameter DateParam { get; set; }

        protected override string PublishGroup => ViewTree.PublishGroup(35508);

        protected override void NavigateControl()
        {
            IDParam = FindAssistant(ViewTree.PublishGroup(17115), DbType.Int32);
            CommentIDParam = FindAssistant(ViewTree.PublishGroup(35796), DbType.Int64);
            ContentsParam = FindAssistant(ViewTree.PublishGroup(35817), DbType.String);
            UpdateNumberParam = FindAssistant(ViewTree.PublishGroup(35836), DbType.Int64);
            // The deleted value is bound as Int32, so a flag is passed as an integer rather than
            // as a boolean type.
            DeletedParam = FindAssistant(ViewTree.PublishGroup(35863), DbType.Int32);
            // The date is bound as Int64, the same type used for DateParam in CommentInsert.
            DateParam = FindAssistant(ViewTree.PublishGroup(35880), DbType.Int64);
        }
    }
}
