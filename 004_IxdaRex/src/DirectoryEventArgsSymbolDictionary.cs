/*
 * Casts an object to GroupEventArgs with as; event arguments of any other type, or null, come back
 * as null.
 */
using IxdaRex.WPF.ProcessWindow;
using System.Windows.Controls;
using WindowsInstaller;

namespace IxdaRex
{
    internal sealed class DirectoryEventArgsSymbolDictionary
    {
        internal static CoreLib.GroupEventArgs PublishGroup(object colorInstance)
        {
            return colorInstance as CoreLib.GroupEventArgs;
        }
    }
}
