using Seldevel.PacketGenerator;

namespace CoreLib
{
    internal sealed class ImageContext
    {
        internal static IPacketGeneratorSettings colorInstance;
    }
}
