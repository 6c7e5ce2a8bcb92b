/*
 * Resets a caller's ConfiguredTaskAwaiter for a string task to its default value through the ref
 * parameter, overwriting the caller's variable.
 */
using System.Runtime.CompilerServices;

namespace IxdaRex
{
    internal sealed class FunctionSetSymbolDictionary
    {
        internal static void PublishGroup(ref ConfiguredTaskAwaitable<string>.ConfiguredTaskAwaiter colorInstance) {
            colorInstance = default(ConfiguredTaskAwaitable<string>.ConfiguredTaskAwaiter);
        }
    }
}
