using System.Diagnostics;

namespace CoreLib
{
    public static class QueueProvider
    {
        /// <summary>
        /// Gets the high-resolution relative time, with a frequency of 100 nanosecond units (10 million units per second)
        /// </summary>
        /// <returns></returns>
        public static long GetAbsoluteTime()
        {
            // Converts ticks to 100 ns units through a double, e.g. 3,000,000 ticks at 3 MHz gives
            // 10,000,000. Precision drops once values grow large.
            return (long) (Stopwatch.GetTimestamp()/(double) Stopwatch.Frequency*1e7);
        }
    }
}
