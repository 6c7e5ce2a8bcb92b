using MagHubShared;

namespace CoreLib
{
    internal sealed class PcitureInvoker
    {
        internal static MagHubConfigUrl colorInstance;
    }
}
