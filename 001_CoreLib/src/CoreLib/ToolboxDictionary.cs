/*
 * Casts an object directly to SettingAttribute; an object of another type throws
 * InvalidCastException.
 */
using System.Numerics;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class ToolboxDictionary
    {
        internal static Seldevel.Settings.SettingAttribute PublishGroup(object colorInstance)
        {
            return (Seldevel.Settings.SettingAttribute)colorInstance;
        }
    }
}
