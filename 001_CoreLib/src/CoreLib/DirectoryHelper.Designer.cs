using Seldevel.PacketGenerator;

namespace CoreLib
{
    internal sealed class DirectoryHelper
    {
        internal static PacketInformation[] colorInstance;
    }
}
