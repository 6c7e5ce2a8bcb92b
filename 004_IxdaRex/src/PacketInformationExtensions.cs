/*
 * Reads the target port range from the object TreeNodeLoader.PublishGroup returns for the packet's
 * generator settings and writes both ends into the ref arguments.
 */
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    internal static class PacketInformationExtensions
    {
        public static void GetTargetPortRange(this PacketInformation packetInformation, ref ushort targetPortStart, ref ushort targetPortEnd)
        {
            var windowsUdpSettings = TreeNodeLoader.PublishGroup(packetInformation.GeneratorSettings);

            targetPortStart = windowsUdpSettings.TargetPortStart;
            targetPortEnd = windowsUdpSettings.TargetPortEnd;
        }
    }
}
