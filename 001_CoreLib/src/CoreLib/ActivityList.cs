using Seldevel.Settings;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    /// <summary>
    /// Carries no settings of its own beyond SettingsBase.
    /// </summary>
    public class ActivityList : SettingsBase, IPacketGeneratorSettings
    {
        public ActivityList() { }
    }
}
