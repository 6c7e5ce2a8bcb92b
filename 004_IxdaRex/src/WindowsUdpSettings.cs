/*
 * Generator settings for the target UDP port range, defaulting to 33434 for the start and 33625
 * for the end on Windows.
 */
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace IxdaRex
{
    public class WindowsUdpSettings : SettingsBase, IPacketGeneratorSettings
    {
        [Setting((ushort)33434, Seldevel.Common.ProductOS.Windows, true)]
        public ushort TargetPortStart { get; set; }

        [Setting((ushort)33625, Seldevel.Common.ProductOS.Windows, true)]
        public ushort TargetPortEnd { get; set; }
    }
}
