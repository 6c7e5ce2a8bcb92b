/*
 * Declares an Int32 ID, an Int64 comment ID and an Int64 update-number parameter for the command
 * text that PublishGroup returns.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal class ContextHelper : FormQueue
    {
        public SqliteParameter IDParam { get; set; }
        public SqliteParameter CommentIDParam { get; set; }
        public SqliteParameter UpdateNumberParam { get; set; }

        protected override string PublishGroup => ViewTree.PublishGroup(35891);

        protected override void NavigateControl()
        {
            IDParam = FindAssistant(ViewTree.PublishGroup(17115), DbType.Int32);
            // The lookup keys for the comment ID and the update number are the same ones
            // QueueFactory and CommentInsert use for their parameters of the same names.
            CommentIDParam = FindAssistant(ViewTree.PublishGroup(35796), DbType.Int64);
            UpdateNumberParam = FindAssistant(ViewTree.PublishGroup(35836), DbType.Int64);
        }
    }
}
