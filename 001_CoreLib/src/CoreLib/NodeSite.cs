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
            int collectorOrder = System.Collections.Comparer.Default.Compare(x.Collector.CollectorID, y.Collector.CollectorID);
            if (collectorOrder != 0)
                return collectorOrder;

            return System.Collections.Comparer.Default.Compare(x.Host.HostID, y.Host.HostID);
        }
    }
}
