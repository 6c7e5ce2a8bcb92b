/*
 * Allocates a ViewScope array of the given length, elements at default.
 */
namespace CoreLib
{
    internal sealed class SelectionSettings
    {
        internal static ViewScope[] PublishGroup(int colorInstance)
        {
            return new ViewScope[colorInstance];
        }
    }
}
