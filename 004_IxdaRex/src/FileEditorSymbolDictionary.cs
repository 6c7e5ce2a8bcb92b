/*
 * Resets a caller's TaskAwaiter<IPAddress> to its default value in place through the ref
 * parameter.
 */
using System.Net;
using System.Runtime.CompilerServices;

namespace IxdaRex
{
    internal sealed class FileEditorSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<IPAddress> colorInstance) {
            colorInstance = default(TaskAwaiter<IPAddress>);
        }
    }
}
