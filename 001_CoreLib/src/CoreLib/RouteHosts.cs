using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    /// <summary>
    /// The hosts of a route by hop number, in hop order. A hop that did not answer holds the
    /// empty host, whose address is not usable.
    /// </summary>
    public class RouteHosts : IEnumerable<KeyValuePair<ushort, ViewScope>>
    {
        readonly SortedList<ushort, ViewScope> hosts = new SortedList<ushort, ViewScope>();

        public ViewScope this[ushort hop]
        {
            get => hosts[hop];
            set => hosts[hop] = value;
        }

        public int Count => hosts.Count;

        public bool HasHostAtHop(ushort hop) => hosts.ContainsKey(hop);

        public bool TryGetHost(ushort hop, out ViewScope host) => hosts.TryGetValue(hop, out host);

        public bool TryGetHopNumber(ViewScope host, out ushort hop)
        {
            int index = hosts.IndexOfValue(host);
            hop = index < 0 ? (ushort)0 : hosts.Keys[index];
            return index >= 0;
        }

        public void Set(ushort hop, ViewScope host) => hosts[hop] = host;

        public bool Remove(ushort hop) => hosts.Remove(hop);

        /// <summary>
        /// Removes the host from every hop but the given one.
        /// </summary>
        public void RemoveHostsNotAtHop(ViewScope host, ushort hop)
        {
            foreach (var other in hosts.Where(h => h.Key != hop && h.Value == host).Select(h => h.Key).ToList())
                hosts.Remove(other);
        }

        /// <summary>
        /// Drops every hop after the given one.
        /// </summary>
        public void ShortenToHop(ushort hop)
        {
            while (hosts.Count > 0 && hosts.Keys[hosts.Count - 1] > hop)
                hosts.RemoveAt(hosts.Count - 1);
        }

        /// <summary>
        /// A host that answered at more than one hop keeps only its last hop; empty hosts may
        /// stand at many hops.
        /// </summary>
        public void FixDuplicateOrdering()
        {
            var seen = new HashSet<ViewScope>();
            for (int i = hosts.Count - 1; i >= 0; i--)
            {
                var host = hosts.Values[i];
                if (IsResponsive(host) && !seen.Add(host))
                    hosts.RemoveAt(i);
            }
        }

        public RouteHosts Copy()
        {
            var copy = new RouteHosts();
            foreach (var hop in hosts)
                copy.hosts.Add(hop.Key, hop.Value);
            return copy;
        }

        public ViewScope LastHost => hosts.Count == 0 ? null : hosts.Values[hosts.Count - 1];

        public ushort LastHopNumber => hosts.Count == 0 ? (ushort)0 : hosts.Keys[hosts.Count - 1];

        /// <summary>
        /// True when both routes have the same host at every hop.
        /// </summary>
        public bool HasSameHosts(RouteHosts other)
        {
            if (other == null || other.Count != Count)
                return false;
            return hosts.All(hop => other.TryGetHost(hop.Key, out var host) && SameHost(hop.Value, host));
        }

        /// <summary>
        /// True when every host that answered in the other route stands at the same hop here.
        /// </summary>
        public bool Matches(RouteHosts other)
        {
            return other.hosts.Where(hop => IsResponsive(hop.Value))
                .All(hop => TryGetHost(hop.Key, out var host) && host != null && host.NavigateControl(hop.Value));
        }

        /// <summary>
        /// The number of hops whose host answered.
        /// </summary>
        public int ResponsiveHosts => hosts.Values.Count(IsResponsive);

        public int[] GetHostIDs() => hosts.Values.Select(host => host.HostID).ToArray();

        public IEnumerable<ViewScope> GetHosts() => hosts.Values;

        static bool IsResponsive(ViewScope host) => host != null && Utils.ConfigTypeSymbolDictionary.QuoteDrive(host.IPAddress);

        static bool SameHost(ViewScope first, ViewScope second)
        {
            return first == second || (first != null && second != null && first.HostID == second.HostID && first.NavigateControl(second));
        }

        public IEnumerator<KeyValuePair<ushort, ViewScope>> GetEnumerator() => hosts.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
