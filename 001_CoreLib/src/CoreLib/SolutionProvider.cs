/*
 * Casts an object directly to StreamDesigner, throwing InvalidCastException on a type mismatch.
 */
using Jint.Native;

using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class SolutionProvider
    {
        internal static StreamDesigner PublishGroup(object colorInstance)
        {
            return (StreamDesigner)colorInstance;
        }
    }
}
