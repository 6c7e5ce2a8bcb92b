/*
 * Declares four SQLite parameters for a FormQueue command whose text, in both its default and
 * alternate forms, comes from ViewTree.PublishGroup lookups. NavigateControl fills the properties,
 * so they stay null until it has run.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal class AspectEventArgs : FormQueue
    {
        public SqliteParameter SessionParam { get; set; }
        public SqliteParameter StartDbIDParam { get; set; }
        public SqliteParameter EndDbIDParam { get; set; }
        public SqliteParameter LimitParam { get; set; }

        protected override string PublishGroup => ViewTree.PublishGroup(29491);
        protected override string QuoteDrive => ViewTree.PublishGroup(30551);

        protected override void NavigateControl()
        {
            SessionParam = FindAssistant(ViewTree.PublishGroup(29453), DbType.Int32);
            // The start and end IDs are bound as Int64, while the session and limit are Int32.
            StartDbIDParam = FindAssistant(ViewTree.PublishGroup(31703), DbType.Int64);
            EndDbIDParam = FindAssistant(ViewTree.PublishGroup(31718), DbType.Int64);
            LimitParam = FindAssistant(ViewTree.PublishGroup(31731), DbType.Int32);
        }
    }
}
