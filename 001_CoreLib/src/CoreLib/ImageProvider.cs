/*
 * Declares two Int64 parameters, an ID and a last hub sample set ID, for the command named by
 * PublishGroup.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    public class ImageProvider : FormQueue
    {
        public SqliteParameter IDParam { get; set; }
        public SqliteParameter LastHubSampleSetIDParam { get; set; }

        protected override string PublishGroup => ViewTree.PublishGroup(36992);

        protected override void NavigateControl()
        {
            // The ID here is Int64, unlike the Int32 IDParam in PartitionEditor and QueueFactory.
            IDParam = FindAssistant(ViewTree.PublishGroup(37144), DbType.Int64);
            LastHubSampleSetIDParam = FindAssistant(ViewTree.PublishGroup(37151), DbType.Int64);
        }
    }
}
