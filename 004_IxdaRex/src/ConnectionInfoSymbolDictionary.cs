using IxdaRex.WPF;
using IxdaRex.WPF.Configuration.Settings;
using IxdaRex.WPF.DevicesWindow;
using IxdaRex.WPF.Helpers.DragDroppable;
using IxdaRex.WPF.In_Page_Configuration;
using IxdaRex.WPF.PrivilegedCommands;
using IxdaRex.WPF.Win32;

namespace IxdaRex
{
    internal sealed class ConnectionInfoSymbolDictionary
    {
        /// <summary>
        /// Returns the window count as nuint; the int length is never negative, so no value
        /// changes. A null array throws NullReferenceException.
        /// </summary>
        internal static nuint PublishGroup(IxdaRex.WPF.TraceWindow[] colorInstance) {
            return (nuint)colorInstance.Length;
        }
    }
}
