/*
 * Casts an object directly to DiskFactory, so any object of an incompatible type throws
 * InvalidCastException.
 */
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class SolutionList
    {
        internal static DiskFactory PublishGroup(object colorInstance)
        {
            return (DiskFactory)colorInstance;
        }
    }
}
