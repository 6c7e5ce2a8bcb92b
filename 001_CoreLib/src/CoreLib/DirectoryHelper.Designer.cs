using Seldevel.PacketGenerator;
using Seldevel.ReverseDNS;

namespace CoreLib
{
    internal sealed class DirectoryHelper
    {
        internal static PacketInformation[] colorInstance;
    }
}
