/*
 * Adds one to a decimal, for example 2.5 becomes 3.5; decimal.MaxValue throws OverflowException.
 */
using Seldevel.ExceptionManagement;
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class ResourceAttribute
    {
        internal static decimal PublishGroup(decimal colorInstance)
        {
            return colorInstance + 1;
        }
    }
}
