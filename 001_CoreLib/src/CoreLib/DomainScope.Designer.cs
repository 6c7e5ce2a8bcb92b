using MagHubClient;

namespace CoreLib
{
    internal sealed class DomainScope
    {
        internal static MagnetoClient colorInstance;
    }
}
