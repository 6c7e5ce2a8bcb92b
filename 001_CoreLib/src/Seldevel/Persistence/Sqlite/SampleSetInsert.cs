/*
 * A DiskOptions command that declares an Int32 route, an Int64 date-time and a binary latencies
 * parameter.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace Seldevel.Persistence.Sqlite
{
    public class SampleSetInsert : CoreLib.DiskOptions
    {
        public SqliteParameter RouteParam { get; set; }
        public SqliteParameter DateTimeParam { get; set; }
        public SqliteParameter LatenciesParam { get; set; }

        protected override string PublishGroup => CoreLib.ViewTree.PublishGroup(28776);

        protected override void NavigateControl()
        {
            RouteParam = FindAssistant(CoreLib.ViewTree.PublishGroup(28958), DbType.Int32);
            DateTimeParam = FindAssistant(CoreLib.ViewTree.PublishGroup(28971), DbType.Int64);
            // Latencies are bound as DbType.Binary, so the value is passed as a byte blob.
            LatenciesParam = FindAssistant(CoreLib.ViewTree.PublishGroup(28990), DbType.Binary);
        }
    }
}
