/*
 * Converts with as to Seldevel.Utils.Enumeration, giving null when the object is not one.
 */
namespace Utils
{
    internal sealed class DockingPaneSettingsSymbolDictionary
    {
        internal static Seldevel.Utils.Enumeration PublishGroup(object value)
        {
            return value as Seldevel.Utils.Enumeration;
        }
    }
}
