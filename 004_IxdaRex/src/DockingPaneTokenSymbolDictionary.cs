/*
 * Overwrites a caller's TaskAwaiter<SelectionConverter> with its default value through the ref
 * parameter, resetting the caller's own variable.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace IxdaRex
{
    internal sealed class DockingPaneTokenSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<SelectionConverter> colorInstance) {
            colorInstance = default(TaskAwaiter<SelectionConverter>);
        }
    }
}
