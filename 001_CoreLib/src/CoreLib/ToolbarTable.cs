/*
 * Declares a single Int32 session parameter. It has an alternate command text and a property that
 * reads and writes the inherited connection.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal class ToolbarTable : FormQueue
    {
        public SqliteParameter SessionParam { get; set; }
        /// <summary>
        /// The property has no storage of its own, so setting it replaces the connection field that
        /// the base class uses.
        /// </summary>
        public SqliteConnection SearchBookmark { get => connection; set => connection = value; }

        protected override string QuoteDrive => ViewTree.PublishGroup(32201);
        protected override string PublishGroup => ViewTree.PublishGroup(32363);

        protected override void NavigateControl()
        {
            SessionParam = FindAssistant(ViewTree.PublishGroup(16559), DbType.Int32);
        }
    }
}
