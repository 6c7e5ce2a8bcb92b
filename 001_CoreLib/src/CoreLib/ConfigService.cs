using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    /// <summary>
    /// Empty settings type; what it has comes from SettingsBase, which serializes it for IPacketGeneratorSettings.
    /// </summary>
    public class ConfigService : Seldevel.Settings.SettingsBase, IPacketGeneratorSettings
    {
    }
}
