using Microsoft.Data.Sqlite;

namespace CoreLib
{
    /// <summary>
    /// One session's database. The schema steps run on a connection in this order when a session
    /// database is made: connection settings, the session tables, the sample and aggregation
    /// tables, the indexes. The sample group can be dropped and made again when its rows move to
    /// another file. The
    /// queries of the prepared commands sit behind the hidden string table.
    /// </summary>
    public partial class Activator
    {
        public static void EnableReference(SqliteConnection connection) => Run(connection, "PRAGMA foreign_keys = ON;");

        public static void FindPartition(SqliteConnection connection) => Run(connection,
            "CREATE TABLE IF NOT EXISTS Hosts (HostID INTEGER PRIMARY KEY, IP TEXT, DNS TEXT, Description TEXT, UpdateNumber INTEGER);" +
            "CREATE TABLE IF NOT EXISTS Comments (CommentID INTEGER PRIMARY KEY, SessionID INTEGER, Contents TEXT, Date INTEGER, UpdateNumber INTEGER);");

        public static void UpdateBuilder(SqliteConnection connection) => Run(connection,
            "CREATE TABLE IF NOT EXISTS SampleSets (RouteID INTEGER, DateTime INTEGER, Latencies BLOB);" +
            "CREATE TABLE IF NOT EXISTS HostAgentAggregation (SessionDBID INTEGER, BucketSizeMS INTEGER, SampleSetEndTime INTEGER, IsDelta INTEGER, AggregationComplete INTEGER DEFAULT 0);" +
            "CREATE TABLE IF NOT EXISTS HostAggregation (SessionDBID INTEGER, BucketSizeMS INTEGER, LatencyAverage REAL, LatencyMinimum REAL, LatencyMaximum REAL, SentCount INTEGER, " +
            "LostCount INTEGER, HostDbID INTEGER, Jitter REAL, HasStartStop INTEGER, HasNonParticipating INTEGER, Timestamp INTEGER);" +
            "CREATE TABLE IF NOT EXISTS SessionAggregation (ID INTEGER PRIMARY KEY, SessionDBID INTEGER, EndTime INTEGER);");

        public static void ListVector(SqliteConnection connection) => Run(connection,
            "CREATE INDEX IF NOT EXISTS SampleSetsByTime ON SampleSets (DateTime);");

        public static void ClearGroup(SqliteConnection connection) => Run(connection, "DROP TABLE IF EXISTS SampleSets;");

        static void Run(SqliteConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }
    }
}
