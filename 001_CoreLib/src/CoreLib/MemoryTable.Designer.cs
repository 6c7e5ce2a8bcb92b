using MagHubClient;

namespace CoreLib
{
    internal sealed class MemoryTable
    {
        internal static SentinelClient colorInstance;
    }
}
