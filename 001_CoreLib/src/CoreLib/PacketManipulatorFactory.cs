using Seldevel.Settings;

using Seldevel.PacketGenerator;

using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using Seldevel.ExceptionManagement;

namespace CoreLib {
    /// <summary>
    /// Represents a method delegate that can be used to generate a custom packet manipulator.
    /// </summary>
    /// <param name="info">The packet information (e.g. with the user settings specified in the Settings object.</param>
    /// <param name="genSettings">The packet generator settings containing the target information (address family, etc.)</param>
    public delegate IMetaStuff PcitureScope(PacketGenInfo info, IPacketGeneratorSettings genSettings);
}
