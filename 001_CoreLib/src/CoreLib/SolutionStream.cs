/*
 * Resets an AspectTree variable passed by ref to its default value, replacing whatever the caller
 * held.
 */
using Seldevel.Utils;

using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class SolutionStream
    {
        internal static void PublishGroup(ref AspectTree colorInstance)
        {
            colorInstance = default(AspectTree);
        }
    }
}
