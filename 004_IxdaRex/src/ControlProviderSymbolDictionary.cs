/*
 * Replaces a caller's TaskAwaiter<long> with the default awaiter by writing through the ref
 * parameter.
 */
using System.Runtime.CompilerServices;

namespace IxdaRex
{
    internal sealed class ControlProviderSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<long> colorInstance) {
            colorInstance = default(TaskAwaiter<long>);
        }
    }
}
