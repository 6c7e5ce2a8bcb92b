/*
 * Clears a nullable bool passed by ref, leaving it null rather than false.
 */
using System.Data.Common;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    internal sealed class WindowService
    {
        internal static void PublishGroup(ref bool? colorInstance)
        {
            colorInstance = default(bool?);
        }
    }
}
