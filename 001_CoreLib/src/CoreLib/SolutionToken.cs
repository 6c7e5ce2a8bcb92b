/*
 * Resets a ControlSerializer variable passed by ref to its default value, so the caller's variable
 * no longer holds its previous contents.
 */
using Jint;
using Jint.Native;
using Jint.Native.Function;
using Jint.Runtime;
using Jint.Runtime.Descriptors;
using Seldevel.ExceptionManagement;
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class SolutionToken
    {
        internal static void PublishGroup(ref ControlSerializer colorInstance)
        {
            colorInstance = default(ControlSerializer);
        }
    }
}
