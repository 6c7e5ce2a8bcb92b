/*
 * Resets a caller's TaskAwaiter<MenuItemTable> to its default value by writing through the ref
 * parameter, so the caller's variable no longer refers to its earlier awaiter.
 */
using IxdaRex.WPF;
using IxdaRex.WPF.ProcessWindow;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class DialogTreeSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<CoreLib.MenuItemTable> colorInstance) {
            colorInstance = default(TaskAwaiter<CoreLib.MenuItemTable>);
        }
    }
}
