/*
 * Collects latency statistics for one data point. Each sample passed to AllocateFile is sorted by
 * DriveSet tests into one of three cases: a lost packet, a non-participating mark, or a valid
 * latency that updates the minimum, the maximum and a running average. Derived properties compute
 * the loss percentage and whether usable data exists from those counters. The route fields hold
 * per-host arrays that are set from outside.
 */
using Remoting;
using System;
using Seldevel.Model;

namespace CoreLib
{
    [ConstructClass(ConstructType.Public)]
    public class MethodSettings : IDataPointBucket, IDisposable
    {

        private long period;
        public long Period
        {
            get { return period; }
            set { period = value; }
        }

        private bool isStartTrace;
        public bool IsStartTrace
        {
            get { return isStartTrace; }
            set { isStartTrace = value; }
        }

        private int unitNumber;
        public int UnitNumber
        {
            get { return unitNumber; }
            set { unitNumber = value; }
        }

        private float firstLatency;
        public float FirstLatency
        {
            get { return firstLatency; }
            set { firstLatency = value; }
        }

        private float latencyMinimum;
        public float LatencyMinimum
        {
            get { return latencyMinimum; }
            set { latencyMinimum = value; }
        }
        private float latencyMaximum;
        public float LatencyMaximum
        {
            get { return latencyMaximum; }
            set { latencyMaximum = value; }
        }

        private float jitter;
        public float Jitter
        {
            get { return jitter; }
            set { jitter = value; }
        }

        /// <summary>
        /// Applies the same DriveSet test used for lost samples in AllocateFile to FirstLatency.
        /// </summary>
        public bool QuoteDrive
        {
            get
            {
                return DriveSet.QuoteDrive(FirstLatency);
            }
        }

        /// <summary>
        /// Applies the non-participating test from AllocateFile to FirstLatency.
        /// </summary>
        public bool FirstIsNotParticipating
        {
            get
            {
                return DriveSet.UncheckPane(FirstLatency);
            }
        }

        /// <summary>
        /// Starts from the same DriveSet value that AllocateFile restores when the average turns
        /// NaN.
        /// </summary>
        private float averageLatency = DriveSet.nextAddress;
        public float AverageLatency
        {
            get { return averageLatency; }
            set { averageLatency = value; }
        }

        private short latencyCount;
        public short LatencyCount
        {
            get { return latencyCount; }
            set { latencyCount = value; }
        }
        private bool hasNotParticipating;
        public bool HasNotParticipating
        {
            get { return hasNotParticipating; }
            set { hasNotParticipating = value; }
        }

        /// <summary>
        /// Loss is taken against valid plus lost samples. Example: 9 latencies and 3 lost give 100
        /// × 3 / 12 = 25. With no valid latencies the result is 100 if anything was lost, else 0.
        /// </summary>
        public float LostPacketPc
        {
            get
            {
                if (LatencyCount == 0)
                {
                    if (LostPacketCount > 0) return 100;
                    return 0;
                }

                return 100f * LostPacketCount / (LatencyCount + LostPacketCount);
            }
        }

        private short lostPacketCount;
        public short LostPacketCount
        {
            get { return lostPacketCount; }
            set { lostPacketCount = value; }
        }
        public bool NavigateControl
        {
            get
            {
                return LostPacketCount > 0;
            }
        }
        /// <summary>
        /// True only when at least one valid latency was recorded and no sample was marked
        /// non-participating.
        /// </summary>
        public bool HasData
        {
            get
            {
                if (LatencyCount > 0)
                {
                    return !HasNotParticipating;
                }
                return false;
            }
        }

        public void AllocateFile(float latency)
        {
            // The lost test runs first, so a value that passes both tests is counted as lost.
            if (DriveSet.QuoteDrive(latency))
            {
                LostPacketCount++;
                return;
            }
            if (DriveSet.UncheckPane(latency))
            {
                HasNotParticipating = true;
                return;
            }

            // A stored 0 counts as unset, so the first valid sample sets both the minimum and the
            // maximum.
            if (LatencyMinimum == 0f || latency < LatencyMinimum)
            {
                LatencyMinimum = latency;
            }
            if (LatencyMaximum == 0f || latency > LatencyMaximum)
            {
                LatencyMaximum = latency;
            }

            // The running average is rebuilt from the old mean and count. Example: average 10 over
            // 2 samples plus 16 gives a total of 36, the count becomes 3 and the average 12. The
            // prefix increment updates the count before the division.
            var total = AverageLatency * LatencyCount + latency;
            AverageLatency = total / ++LatencyCount;

            if (float.IsNaN(AverageLatency))
            {
                AverageLatency = DriveSet.nextAddress;
            }
        }

        private int sampleSetIndexEnd;
        public int SampleSetIndexEnd
        {
            get { return sampleSetIndexEnd; }
            set { sampleSetIndexEnd = value; }
        }

        private int sampleSetIndexStart;
        public int SampleSetIndexStart
        {
            get { return sampleSetIndexStart; }
            set { sampleSetIndexStart = value; }
        }
        private long routeBitMask;
        public long RouteBitMask
        {
            get { return routeBitMask; }
            set { routeBitMask = value; }
        }

        private short routeLength;
        public short RouteLength
        {
            get { return routeLength; }
            set { routeLength = value; }
        }
        private float[] routeHostLatencies;
        public float[] RouteHostLatencies
        {
            get { return routeHostLatencies; }
            set { routeHostLatencies = value; }
        }

        private short[] routeHostSentCount;
        public short[] RouteHostSentCount
        {
            get { return routeHostSentCount; }
            set { routeHostSentCount = value; }
        }

        private short[] routeHostLostCount;
        public short[] RouteHostLostCount
        {
            get { return routeHostLostCount; }
            set { routeHostLostCount = value; }
        }

        private bool disposed;
        /// <summary>
        /// Only sets the flag; this object releases nothing.
        /// </summary>
        protected virtual void PublishGroup(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        public void Dispose()
        {
            this.PublishGroup(true);
        }
    }
}
