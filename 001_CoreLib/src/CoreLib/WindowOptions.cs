/*
 * Resets a ConfiguredTaskAwaiter for an IHostStatDef array task, passed by ref, to its default
 * value, which refers to no task or result.
 */
using Jint.Runtime;

using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class WindowOptions
    {
        internal static void PublishGroup(ref System.Runtime.CompilerServices.ConfiguredTaskAwaitable<IHostStatDef[]>.ConfiguredTaskAwaiter colorInstance)
        {
            colorInstance = default(System.Runtime.CompilerServices.ConfiguredTaskAwaitable<IHostStatDef[]>.ConfiguredTaskAwaiter);
        }
    }
}
