/*
 * Casts an object to CloudConnectConfigException with as, so a caught exception of another type
 * yields null.
 */
using Seldevel.Settings;

namespace IxdaRex
{
    internal sealed class DockingPaneManagerSymbolDictionary
    {
        internal static Seldevel.Settings.CloudConnectConfigException PublishGroup(object colorInstance)
        {
            return colorInstance as Seldevel.Settings.CloudConnectConfigException;
        }
    }
}
