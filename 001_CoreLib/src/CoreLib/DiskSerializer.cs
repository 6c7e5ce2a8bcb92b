using System;

namespace CoreLib
{
    /// <summary>
    /// How far the aggregation of one session file has come: buckets of BucketSize are
    /// aggregated up to AggregationEnd.
    /// </summary>
    public class DiskSerializer
    {
        /// <summary>
        /// The folder of the session file this cursor belongs to.
        /// </summary>
        public string DataBaseFolder { get; set; }

        public TimeSpan BucketSize { get; set; }

        public DateTime AggregationEnd { get; set; }

        /// <summary>
        /// Set once the file can get no more data and all of it is aggregated.
        /// </summary>
        public bool AggregationComplete { get; set; }
    }
}
