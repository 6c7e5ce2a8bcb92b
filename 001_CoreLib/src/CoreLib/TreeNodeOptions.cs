
/*
 * Converts an object to DisplaySettings with as, returning null for null or mismatched input.
 */
namespace CoreLib
{
    internal sealed class TreeNodeOptions
    {
        internal static Seldevel.Settings.DisplaySettings PublishGroup(object colorInstance)
        {
            return colorInstance as Seldevel.Settings.DisplaySettings;
        }
    }
}
