/*
 * Resets the referenced TaskAwaiter to its default, so it no longer wraps a task.
 */
using System.Runtime.CompilerServices;

namespace Utils
{
    internal sealed class PaneTreeSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter awaiter)
        {
            awaiter = default;
        }
    }
}
