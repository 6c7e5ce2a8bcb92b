using System;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal static class MenuConverterStore
    {
        /// <summary>
        /// A step that writes the bucket as a row of the host aggregation, for a session and a
        /// bucket size in milliseconds, on the command it is given.
        /// </summary>
        internal static Action<SqliteCommand, int, int> Store(this MenuConverter bucket) => (command, sessionDbID, bucketSizeMS) =>
        {
            command.CommandText = @"INSERT INTO HostAggregation (SessionDBID, BucketSizeMS, LatencyAverage, LatencyMinimum, LatencyMaximum, SentCount, " +
                "LostCount, HostDbID, Jitter, HasStartStop, HasNonParticipating, Timestamp) VALUES (@SessionDBID, @BucketSizeMS, @LatencyAverage, " +
                "@LatencyMinimum, @LatencyMaximum, @SentCount, @LostCount, @HostDbID, @Jitter, @HasStartStop, @HasNonParticipating, @Timestamp)";
            command.Parameters.Clear();
            command.Parameters.AddWithValue($"@{DbFields.SessionDBID}", sessionDbID);
            command.Parameters.AddWithValue("@BucketSizeMS", bucketSizeMS);
            command.Parameters.AddWithValue("@LatencyAverage", bucket.LatencyAverage);
            command.Parameters.AddWithValue("@LatencyMinimum", bucket.LatencyMinimum);
            command.Parameters.AddWithValue("@LatencyMaximum", bucket.LatencyMaximum);
            command.Parameters.AddWithValue("@SentCount", bucket.SentCount);
            command.Parameters.AddWithValue("@LostCount", bucket.LostCount);
            command.Parameters.AddWithValue("@HostDbID", bucket.HostDbID);
            command.Parameters.AddWithValue("@Jitter", bucket.Jitter);
            command.Parameters.AddWithValue("@HasStartStop", bucket.HasStartStop);
            command.Parameters.AddWithValue("@HasNonParticipating", bucket.HasNonParticipating);
            command.Parameters.AddWithValue("@Timestamp", Utils.SelectionContextSymbolDictionary.FindXmlFile(bucket.Timestamp));
            command.ExecuteNonQuery();
            command.Parameters.Clear();
        };
    }
}
