using System;

namespace CoreLib
{
    /// <summary>
    /// One aggregation bucket of a host: the latency figures of the traces that fall in it. The
    /// minimum and maximum stay -1 until a latency is measured.
    /// </summary>
    public class AspectContext : MenuConverter
    {
        public AspectContext(DateTime timestamp)
        {
            Timestamp = timestamp;
        }

        public DateTime Timestamp { get; }

        public float LatencyAverage { get; set; }
        public float LatencyMinimum { get; set; } = -1f;
        public float LatencyMaximum { get; set; } = -1f;
        public int SentCount { get; set; }
        public int LostCount { get; set; }
        public bool HasStartStop { get; set; }
        public bool HasNonParticipating { get; set; }
        public float Jitter { get; set; }
        public int HostDbID { get; set; }
        public long RouteBitMask { get; set; }
        public short RouteLength { get; set; }
        public int RouteID { get; set; }

        /// <summary>
        /// The number of probes that came back.
        /// </summary>
        public int QuoteDrive => SentCount - LostCount;
    }
}
