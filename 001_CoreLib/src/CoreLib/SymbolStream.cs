/*
 * Casts an object directly to PluginSettings, so an object of an incompatible type throws
 * InvalidCastException.
 */
using System.Data.Common;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class SymbolStream
    {
        internal static PluginSettings PublishGroup(object colorInstance)
        {
            return (PluginSettings)colorInstance;
        }
    }
}
