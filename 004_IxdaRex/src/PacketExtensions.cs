/*
 * Extension that returns the packet's Extract<T>() result cast to T.
 */
using PacketDotNet;

namespace IxdaRex
{
    public static class PacketExtensions
    {
        public static T Extract<T>(this Packet packet) where T : Packet
        {
            return (T) packet.Extract<T>();
        }
    }
}
