/*
 * Casts an object to WindowsInstaller.Installer with as, yielding null for null or for other
 * types.
 */
using IxdaRex.WPF;

namespace IxdaRex
{
    internal sealed class ConnectionTreeSymbolDictionary
    {
        internal static WindowsInstaller.Installer PublishGroup(object colorInstance)
        {
            return colorInstance as WindowsInstaller.Installer;
        }
    }
}
