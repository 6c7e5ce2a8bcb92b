/*
 * Casts an object to TcpPacket with as, giving null otherwise.
 */
using PacketDotNet;

namespace IxdaRex
{
    internal sealed class DiskInvoker
    {
        internal static TcpPacket PublishGroup(object colorInstance)
        {
            return colorInstance as TcpPacket;
        }
    }
}
