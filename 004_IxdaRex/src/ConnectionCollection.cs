using IxdaRex.WPF;
using IxdaRex.WPF.Configuration.Settings;
using IxdaRex.WPF.DevicesWindow;
using IxdaRex.WPF.Run;
using IxdaRex.WPF.Windows;
using Seldevel.Win32;

namespace IxdaRex
{
    internal sealed class ConnectionCollection
    {
        /// <summary>
        /// Length is never negative, so widening to nuint loses nothing; null array throws.
        /// </summary>
        internal static nuint PublishGroup(Seldevel.PacketGenerator.PacketInformation[] colorInstance) {
            return (nuint)colorInstance.Length;
        }
    }
}
