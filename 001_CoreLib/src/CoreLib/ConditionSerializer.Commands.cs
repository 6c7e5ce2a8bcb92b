using System.Data;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    // The prepared commands of the aggregation. Their query texts are hidden strings of the
    // program and are absent, so the commands are made with an empty text.

    /// <summary>
    /// Reads a host's aggregation buckets of a time range.
    /// </summary>
    internal class PartitionSite : FormQueue
    {
        public SqliteParameter StartDateParam { get; set; }
        public SqliteParameter EndDataParam { get; set; }
        public SqliteParameter SessionDbIDParam { get; set; }
        public SqliteParameter HostDbIDParam { get; set; }

        protected override string PublishGroup => string.Empty;

        protected override void NavigateControl()
        {
            StartDateParam = FindAssistant("$StartDate", DbType.Int64);
            EndDataParam = FindAssistant("$EndDate", DbType.Int64);
            SessionDbIDParam = FindAssistant("$SessionDbID", DbType.Int32);
            HostDbIDParam = FindAssistant("$HostDbID", DbType.Int32);
        }
    }

    /// <summary>
    /// Reads, for a time range, each network and the number of its clients.
    /// </summary>
    internal class AssemblySerializer : FormQueue
    {
        public SqliteParameter StartTime { get; set; }
        public SqliteParameter EndTime { get; set; }

        protected override string PublishGroup => string.Empty;

        protected override void NavigateControl()
        {
            StartTime = FindAssistant("$StartTime", DbType.Int64);
            EndTime = FindAssistant("$EndTime", DbType.Int64);
        }
    }
}
