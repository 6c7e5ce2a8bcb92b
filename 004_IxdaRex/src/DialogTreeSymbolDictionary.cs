using IxdaRex.WPF;
using IxdaRex.WPF.Networking.Phone.Trace.Protocol;
using IxdaRex.WPF.ProcessWindow;
using IxdaRex.WPF.Win32;
using IxdaRex.WPF.Windows;
using Seldevel.Updater;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class DialogTreeSymbolDictionary
    {
        /// <summary>
        /// Resets the awaiter to default, releasing the task it wrapped; the awaiter must not be
        /// used afterwards.
        /// </summary>
        internal static void PublishGroup(ref TaskAwaiter<CoreLib.MenuItemTable> colorInstance) {
            colorInstance = default(TaskAwaiter<CoreLib.MenuItemTable>);
        }
    }
}
