using Jint.Native;
using Jint.Runtime.Interop;

namespace CoreLib
{
    internal sealed class ActionAttribute
    {
        /// <summary>
        /// The wrapper as a script value.
        /// </summary>
        internal static JsValue PublishGroup(ObjectWrapper colorInstance) => colorInstance;
    }
}
