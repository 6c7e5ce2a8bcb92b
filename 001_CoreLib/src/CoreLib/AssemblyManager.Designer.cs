using MagHubClient;

namespace CoreLib
{
    internal sealed class AssemblyManager
    {
        internal static NetworkFactory colorInstance;
    }
}
