/*
 * Clears a caller's TaskAwaiter<FileInfo> in place by assigning its default value through the ref
 * parameter, so the caller's own variable is reset.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;

namespace IxdaRex
{
    internal sealed class CommandCollectionSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<FileInfo> colorInstance) {
            colorInstance = default(TaskAwaiter<FileInfo>);
        }
    }
}
