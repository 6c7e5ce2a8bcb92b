/*
 * Declares one Int32 session parameter, default and alternate command texts, and a property for
 * the inherited connection.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal class ViewManager : FormQueue
    {
        public SqliteParameter SessionParam { get; set; }
        /// <summary>
        /// Getting or setting this property acts on the base connection field.
        /// </summary>
        public SqliteConnection SearchBookmark { get => connection; set => connection = value; }

        protected override string QuoteDrive => ViewTree.PublishGroup(31928);
        protected override string PublishGroup => ViewTree.PublishGroup(32090);

        protected override void NavigateControl()
        {
            SessionParam = FindAssistant(ViewTree.PublishGroup(16559), DbType.Int32);
        }
    }
}
