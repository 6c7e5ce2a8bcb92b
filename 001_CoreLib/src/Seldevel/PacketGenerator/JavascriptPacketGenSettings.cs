/*
 * Exposes packet-generator settings as a single dynamic ExpandoObject property marked with the
 * Setting attribute.
 */
using System.Dynamic;
using Seldevel.Settings;

namespace Seldevel.PacketGenerator
{
    public class JavascriptPacketGenSettings : SettingsBase, IPacketGeneratorSettings
    {
        [Setting]
        public ExpandoObject Settings { get; set; }
    }
}
