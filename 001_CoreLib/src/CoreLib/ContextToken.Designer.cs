using System.Collections.Generic;
using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class ContextToken
    {
        internal static IEnumerable<ClientSentinelInfo> colorInstance;
    }
}
