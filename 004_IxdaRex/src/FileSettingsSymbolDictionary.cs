/*
 * Resets a caller's TaskAwaiter<float> to its default value in place through the ref parameter.
 */
using System.Runtime.CompilerServices;

namespace IxdaRex
{
    internal sealed class FileSettingsSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<float> colorInstance) {
            colorInstance = default(TaskAwaiter<float>);
        }
    }
}
