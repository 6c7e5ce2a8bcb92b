/*
 * Casts an object directly to NodeToken, throwing InvalidCastException on mismatch.
 */
using Seldevel.Persistence;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class ToolbarContext
    {
        internal static NodeToken PublishGroup(object colorInstance)
        {
            return (NodeToken)colorInstance;
        }
    }
}
