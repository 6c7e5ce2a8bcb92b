using MagHubClient;
using System;
using System.Collections.Generic;

namespace CoreLib
{
    public class NodeSite : IComparer<DirectoryStack>
    {
        /// <summary>
        /// Orders pairs by collector ID, then by host ID, comparing each ID by its own value.
        /// </summary>
        public int Compare(DirectoryStack x, DirectoryStack y)
        {
            int hax = System.Collections.Comparer.Default.Compare(x.Collector.CollectorID, y.Collector.CollectorID);
            if (hax != 0)
                return hax;

            return System.Collections.Comparer.Default.Compare(x.Host.HostID, y.Host.HostID);
        }
    }
}
