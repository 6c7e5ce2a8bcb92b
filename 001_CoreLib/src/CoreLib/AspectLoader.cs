/*
 * Declares session and timestamp parameters for a FormQueue command. DisableDatabase can swap in
 * the alternate QuoteDrive text before the base class does its work.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal class AspectLoader : FormQueue
    {
        public SqliteParameter SessionParam { get; set; }
        public SqliteParameter Timestamp { get; set; }
        protected override string QuoteDrive => ViewTree.PublishGroup(29011);
        protected override string PublishGroup => ViewTree.PublishGroup(29265);

        protected override void NavigateControl()
        {
            SessionParam = FindAssistant(ViewTree.PublishGroup(29453), DbType.Int32);
            Timestamp = FindAssistant(ViewTree.PublishGroup(29470), DbType.Int64);
        }

        public override ConditionInvoker DisableDatabase()
        {
            // When useAlternateQuery is false, the command text is left as it is. When it is true,
            // CommandText is set to QuoteDrive before the same base call, so the swap must come
            // before that call.
            if (!useAlternateQuery)
            {
                return base.DisableDatabase();
            }
            command.CommandText = QuoteDrive;
            return base.DisableDatabase();
        }
    }
}
