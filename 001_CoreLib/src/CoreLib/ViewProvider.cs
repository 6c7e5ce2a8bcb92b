/*
 * Allocates a ToolboxTree array of the given length with every slot at its default.
 */
using System.Dynamic;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class ViewProvider
    {
        internal static ToolboxTree[] PublishGroup(int colorInstance)
        {
            return new ToolboxTree[colorInstance];
        }
    }
}
