using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    /// <summary>
    /// Empty type; everything it has comes from IPacketGeneratorSettings.
    /// </summary>
    public class ConfigService : IPacketGeneratorSettings
    {
    }
}
