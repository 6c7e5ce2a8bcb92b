/*
 * Resets a caller's TaskAwaiter<byte[]> to its default value in place through the ref parameter.
 */
using System.Runtime.CompilerServices;

namespace IxdaRex
{
    internal sealed class DatabaseDictionarySymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<byte[]> colorInstance) {
            colorInstance = default(TaskAwaiter<byte[]>);
        }
    }
}
