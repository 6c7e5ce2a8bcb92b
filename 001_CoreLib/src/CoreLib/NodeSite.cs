using MagHubClient;
using System;
using System.Collections.Generic;

namespace CoreLib
{
    public class NodeSite : IComparer<DirectoryStack>
    {
        /// <summary>
        /// Orders pairs by collector ID followed by host ID as one string. Because there is no
        /// separator, "1"+"23" and "12"+"3" compare as equal.
        /// </summary>
        public int Compare(DirectoryStack x, DirectoryStack y)
        {
            string hax = String.Format("{0}{1}", x.Collector.CollectorID, x.Host.HostID);
            string hax2 = String.Format("{0}{1}", y.Collector.CollectorID, y.Host.HostID);

            return hax.CompareTo(hax2);
        }
    }
}
