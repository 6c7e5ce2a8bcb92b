using IxdaRex.WPF;
using IxdaRex.WPF.CommandHistory;
using IxdaRex.WPF.Extensions.DragDrop;
using IxdaRex.WPF.PrivilegedCommands;

namespace IxdaRex
{
    internal sealed class ConnectionTreeSymbolDictionary
    {
        /// <summary>
        /// Yields null when the object is not a WindowsInstaller.Installer, rather than throwing.
        /// </summary>
        internal static WindowsInstaller.Installer PublishGroup(object colorInstance)
        {
            return colorInstance as WindowsInstaller.Installer;
        }
    }
}
