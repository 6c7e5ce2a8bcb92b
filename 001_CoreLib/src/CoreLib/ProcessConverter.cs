/*
 * Casts an object directly to GeneralSettingsChangedHandler, so an object of another type throws
 * InvalidCastException.
 */
namespace CoreLib
{
    internal sealed class ProcessConverter
    {
        internal static Seldevel.Settings.GeneralSettingsChangedHandler PublishGroup(object colorInstance)
        {
            return (Seldevel.Settings.GeneralSettingsChangedHandler)colorInstance;
        }
    }
}
