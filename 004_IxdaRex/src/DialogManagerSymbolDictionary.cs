/*
 * Resets a caller's TaskAwaiter<ExceptionBundle> to its default through the ref parameter,
 * replacing the awaiter the caller held.
 */
using Seldevel.ExceptionManagement;
using System.Runtime.CompilerServices;

namespace IxdaRex
{
    internal sealed class DialogManagerSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<ExceptionBundle> colorInstance) {
            colorInstance = default(TaskAwaiter<ExceptionBundle>);
        }
    }
}
