using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    /// <summary>
    /// One trace's latency per hop number. A hop of the route that has no latency yet holds
    /// DriveSet.rootNode.
    /// </summary>
    public class FileContext : Dictionary<ushort, float>
    {
        public static FileContext PublishGroup(RouteHosts hosts)
        {
            var latencies = new FileContext();
            latencies.AllocateFile(hosts);
            return latencies;
        }

        /// <summary>
        /// Sets the latency of a hop.
        /// </summary>
        public void QuoteDrive(ushort hopNumber, float latency)
        {
            this[hopNumber] = latency;
        }

        /// <summary>
        /// Makes the hops follow the route: a hop the route gained starts without a latency, and
        /// a hop the route no longer has is dropped. Latencies of the other hops stay.
        /// </summary>
        public void AllocateFile(RouteHosts hosts)
        {
            foreach (var hop in hosts)
            {
                if (!ContainsKey(hop.Key))
                    this[hop.Key] = DriveSet.rootNode;
            }
            foreach (var hop in Keys.Where(hop => !hosts.HasHostAtHop(hop)).ToList())
                Remove(hop);
        }
    }
}
