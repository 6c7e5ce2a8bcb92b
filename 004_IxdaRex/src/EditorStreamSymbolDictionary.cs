/*
 * Replaces a caller's TaskAwaiter<TimeSpan> with the default awaiter by assigning through the ref
 * parameter.
 */
using System;
using System.Runtime.CompilerServices;
using System.Timers;

namespace IxdaRex
{
    internal sealed class EditorStreamSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<TimeSpan> colorInstance) {
            colorInstance = default(TaskAwaiter<TimeSpan>);
        }
    }
}
