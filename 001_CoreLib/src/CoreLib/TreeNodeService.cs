/*
 * Casts an object directly to CommandHelper, so an incompatible object throws
 * InvalidCastException.
 */
using Seldevel.ExceptionManagement;
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class TreeNodeService
    {
        internal static CommandHelper PublishGroup(object colorInstance)
        {
            return (CommandHelper)colorInstance;
        }
    }
}
