using System;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Per-route statistics row; latencies are floats and SentCount and LostCount are ints.
    /// </summary>
    public interface MenuConverter 
    {
        float LatencyAverage { get; set; }
        float LatencyMinimum { get; set;}
        float LatencyMaximum { get; set;}
        int SentCount { get; set;}
        int LostCount { get; set;}
        bool HasStartStop { get; set;}
        bool HasNonParticipating { get; set;}
        float Jitter { get; set;}
        /// <summary>
        /// HostDbID and RouteID link this row to stored host and route records.
        /// </summary>
        int HostDbID { get; set;}

        /// <summary>
        /// 64-bit (64-48=16 bit reserved for length) sequence of 1s and 0s, with each 1 representing non-reached hop.
        /// </summary>
        long RouteBitMask { get; set; }

        /// <summary>
        /// The number of hops in this route.
        /// </summary>
        short RouteLength { get; set; }

        /// <summary>
        /// Immutable field of current timestamp generated upon STAT creation.
        /// </summary>
        DateTime Timestamp { get; }

        /// <summary>
        /// Along with HostDbID, ties the row to a stored route.
        /// </summary>
        int RouteID { get; set; }
    }
}
