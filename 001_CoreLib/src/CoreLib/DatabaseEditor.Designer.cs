using MagHubClient;
using Remoting;

namespace CoreLib
{
    internal sealed class DatabaseEditor
    {
        internal static IClientTransport colorInstance;
    }
}
