namespace CoreLib
{
    /// <summary>
    /// A route: the hosts a trace passed, by hop. PublishGroup counts the traces that use it.
    /// </summary>
    public class ActivityConverter
    {
        public ActivityConverter()
        {
        }

        /// <summary>
        /// A route through the given hosts, the first at hop 1.
        /// </summary>
        public ActivityConverter(ViewScope[] hosts)
        {
            for (int i = 0; i < hosts.Length; i++)
                Hosts.Set((ushort)(i + 1), hosts[i]);
        }

        public RouteHosts Hosts { get; private set; } = new RouteHosts();

        public long RouteID { get; set; }

        public long DbID { get; set; }

        public bool IsComplete { get; set; }

        /// <summary>
        /// The number of traces that use this route.
        /// </summary>
        public int PublishGroup { get; set; }

        /// <summary>
        /// The hop a host, given by its ID, is at on this route.
        /// </summary>
        public bool NavigateControl(int hostID, out ushort hop)
        {
            foreach (var entry in Hosts)
                if (entry.Value.HostID == hostID)
                {
                    hop = entry.Key;
                    return true;
                }
            hop = 0;
            return false;
        }
        /// <summary>
        /// A new, incomplete route with the same hosts, to be filled by a trace.
        /// </summary>
        public static ActivityConverter QuoteDrive(ActivityConverter route)
        {
            return new ActivityConverter { Hosts = route.Hosts.Copy() };
        }
    }
}
