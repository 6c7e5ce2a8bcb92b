/*
 * Resets a caller's TaskAwaiter<string[]> to its default value by writing through the ref
 * parameter.
 */
using CoreLib;
using System.Runtime.CompilerServices;

namespace IxdaRex
{
    internal sealed class FormSetSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<string[]> colorInstance) {
            colorInstance = default(TaskAwaiter<string[]>);
        }
    }
}
