using IxdaRex.LayoutModels;
using IxdaRex.WPF.DevicesWindow;
using IxdaRex.WPF.Extensions.DragDrop;
using IxdaRex.WPF.In_Page_Configuration.TreeViewItems;
using IxdaRex.WPF.ProcessWindow;
using IxdaRex.WPF.Win32;
using CoreLib.Example.CalcuServer;
using System.Windows.Controls;
using WindowsInstaller;

namespace IxdaRex
{
    internal sealed class DirectoryEventArgsSymbolDictionary
    {
        /// <summary>
        /// Returns null when the object is not a GroupEventArgs, so callers can test the result
        /// instead of catching an exception.
        /// </summary>
        internal static CoreLib.GroupEventArgs PublishGroup(object colorInstance)
        {
            return colorInstance as CoreLib.GroupEventArgs;
        }
    }
}
