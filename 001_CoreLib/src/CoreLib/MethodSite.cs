/*
 * Settings type with no members of its own; all comes from SettingsBase.
 */
using System.Runtime.CompilerServices;
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace CoreLib
{
    public class MethodSite : SettingsBase, IPacketGeneratorSettings
    {
    }
}
