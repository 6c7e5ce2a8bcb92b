using System.Collections.Generic;
using System.Net;

namespace CoreLib
{
    internal sealed class QueueSite
    {
        internal static IEnumerator<IPAddress> colorInstance;
    }
}
