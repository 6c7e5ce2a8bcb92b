using PacketDotNet;
using System.Collections.Concurrent;
using System.Windows.Automation.Peers;

namespace IxdaRex
{
    internal sealed class GroupDictionary
    {
        /// <summary>
        /// Null when the object is not an ICMPv6Packet, e.g. ICMPv4 traffic.
        /// </summary>
        internal static ICMPv6Packet PublishGroup(object colorInstance)
        {
            return colorInstance as ICMPv6Packet;
        }
    }
}
