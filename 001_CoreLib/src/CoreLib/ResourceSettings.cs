using System.Dynamic;

namespace CoreLib
{
    /// <summary>
    /// Latency, jitter and per-hop loss statistics for one route; the three per-hop arrays are
    /// expected to line up by hop.
    /// </summary>
    public class ResourceSettings
    {
        public bool colorInstance;
        private int bucketNumber;
        private float averageLatency;
        private float averageLatencyConnector;
        private float latencyMinimum;
        private float latencyMaximum;
        private short latencyCount;
        private float jitter;
        private float jitterConnector;
        private long routeBitMask;
        private short routeLength;
        private float[] routeHostLatencies;
        private short[] routeHostLostCount;
        private short[] routeHostSentCount;
        private bool hasNotParticipating;
        private short lostPacketCount;

        public ResourceSettings()
        {
            // Starts from the same state that PublishGroup sets, so a new instance and a reset one
            // are alike.
            PublishGroup();
        }

        public int BucketNumber
        {
            get => bucketNumber;
            set => bucketNumber = value;
        }

        /// <summary>
        /// Average latency (ms) across the route
        /// </summary>
        public float AverageLatency
        {
            get => averageLatency;
            set => averageLatency = value;
        }

        public float AverageLatencyConnector
        {
            get => averageLatencyConnector;
            set => averageLatencyConnector = value;
        }

        public float LatencyMinimum
        {
            get => latencyMinimum;
            set => latencyMinimum = value;
        }

        public float LatencyMaximum
        {
            get => latencyMaximum;
            set => latencyMaximum = value;
        }

        public short LatencyCount
        {
            get => latencyCount;
            set => latencyCount = value;
        }

        /// <summary>
        /// Spread in latency (ms) across the route
        /// </summary>
        public float Jitter
        {
            get => jitter;
            set => jitter = value;
        }

        public float JitterConnector
        {
            get => jitterConnector;
            set => jitterConnector = value;
        }

        public long RouteBitMask
        {
            get => routeBitMask;
            set => routeBitMask = value;
        }

        /// <summary>
        /// Number of hosts the route passes through to reach the target
        /// </summary>
        public short RouteLength
        {
            get => routeLength;
            set => routeLength = value;
        }

        /// <summary>
        /// Latency reported by each host on the route
        /// </summary>
        public float[] RouteHostLatencies
        {
            get => routeHostLatencies;
            set => routeHostLatencies = value;
        }

        /// <summary>
        /// Number of packets lost to each host on the route
        /// </summary>
        public short[] RouteHostLostCount
        {
            get => routeHostLostCount;
            set => routeHostLostCount = value;
        }

        /// <summary>
        /// Number of packets sent to each host on the route
        /// </summary>
        public short[] RouteHostSentCount
        {
            get => routeHostSentCount;
            set => routeHostSentCount = value;
        }

        /// <summary>
        /// Is the target for this result not participating
        /// </summary>
        public bool HasNotParticipating
        {
            get => hasNotParticipating;
            set => hasNotParticipating = value;
        }

        /// <summary>
        /// Total packets lost on the route
        /// </summary>
        public short LostPacketCount
        {
            get => lostPacketCount;
            set => lostPacketCount = value;
        }

        /// <summary>
        /// Were any packets lost
        /// </summary>
        public bool HasLostPackets => LostPacketCount > 0;

        /// <summary>
        /// Does it have enough info to calculate final result
        /// </summary>
        public bool HasData => LatencyCount > 0 && !HasNotParticipating;

        /// <summary>
        /// Percent of packets lost during scan
        /// </summary>
        public float LostPacketPc
        {
            get
            {
                // With no latency samples the result is 100 if any packet was lost and 0
                // otherwise, which avoids dividing by zero.
                if (LatencyCount == 0) return LostPacketCount > 0 ? 100 : 0;
                // Loss is measured against all packets sent, answered and lost; for example, 2
                // lost and 6 answered gives 25.
                return 100*(LostPacketCount/(float) (LatencyCount + LostPacketCount));
            }
        }

        /// <summary>
        /// Resets to the empty state. NaN marks the minimum, maximum and connector values as not
        /// measured yet, and the per-hop arrays are empty rather than null.
        /// </summary>
        public void PublishGroup()
        {
            colorInstance = false;
            Jitter = 0f;
            JitterConnector = float.NaN;
            RouteBitMask = 0;
            RouteHostLatencies = new float[0];
            RouteHostLostCount = new short[0];
            RouteHostSentCount = new short[0];
            RouteLength = 0;
            // Average latency starts at DriveSet.nextAddress rather than 0, unlike the other
            // fields.
            AverageLatency = DriveSet.nextAddress;
            LatencyMinimum = float.NaN;
            LatencyMaximum = float.NaN;
            AverageLatencyConnector = float.NaN;
            HasNotParticipating = false;
            LostPacketCount = 0;
            LatencyCount = 0;
        }
    }
}
