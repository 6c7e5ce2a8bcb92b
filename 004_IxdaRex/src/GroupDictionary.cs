using PacketDotNet;
using System.Collections.Concurrent;
using System.Windows.Automation.Peers;

namespace IxdaRex
{
    internal sealed class GroupDictionary
    {
        /// <summary>
        /// Null when the object is not an IcmpV6Packet, e.g. ICMPv4 traffic.
        /// </summary>
        internal static IcmpV6Packet PublishGroup(object colorInstance)
        {
            return colorInstance as IcmpV6Packet;
        }
    }
}
