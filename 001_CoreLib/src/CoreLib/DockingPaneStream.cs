/*
 * Builds an NGraphics Color from the four component values of a FunctionProvider, in that order.
 */
using NGraphics;

namespace CoreLib
{
    public static class DockingPaneStream
    {
        public static Color PublishGroup(this FunctionProvider colorInstance)
        {
            return new Color(colorInstance.CloseComponent, colorInstance.ClearMenuItem, colorInstance.SearchBookmark,
                colorInstance.IncreasePlugin);
        }
    }
}
