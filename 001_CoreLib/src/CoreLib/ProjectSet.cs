/*
 * Allocates a new JsValue array of the given length; a negative length throws OverflowException.
 */
using Jint.Native;

using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class ProjectSet
    {
        internal static JsValue[] PublishGroup(int colorInstance)
        {
            return new JsValue[colorInstance];
        }
    }
}
