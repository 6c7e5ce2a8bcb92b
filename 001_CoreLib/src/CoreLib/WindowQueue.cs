/*
 * Casts an object directly to TreeNodeTable; mismatches throw InvalidCastException.
 */
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class WindowQueue
    {
        internal static TreeNodeTable PublishGroup(object colorInstance)
        {
            return (TreeNodeTable)colorInstance;
        }
    }
}
