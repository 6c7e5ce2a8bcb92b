
/*
 * Creates a PacketGenInfo array of the requested length with default elements; a negative length
 * throws OverflowException.
 */
namespace IxdaRex
{
    internal sealed class ConnectionFactory
    {
        internal static Seldevel.PacketGenerator.PacketGenInfo[] PublishGroup(int colorInstance) {
            return new Seldevel.PacketGenerator.PacketGenInfo[colorInstance];
        }
    }
}
