/*
 * Compares two JsValue operands with != and returns true when they differ.
 */
using Jint;
using Jint.Native;

namespace CoreLib
{
    internal sealed class RegistryList
    {
        internal static bool PublishGroup(JsValue colorInstance, JsValue nextAddress)
        {
            return colorInstance != nextAddress;
        }
    }
}
