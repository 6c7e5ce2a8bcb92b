/*
 * Casts the object to SettingsBase, throwing InvalidCastException when the object is of an
 * unrelated type.
 */
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class EmulatorSerializer
    {
        internal static SettingsBase PublishGroup(object colorInstance)
        {
            return (SettingsBase)colorInstance;
        }
    }
}
