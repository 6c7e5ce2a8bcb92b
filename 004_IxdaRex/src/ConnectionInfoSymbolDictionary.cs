/*
 * Converts a TraceWindow array's length to nuint; Length is never negative, so the value is
 * unchanged, e.g. 5 stays 5.
 */
using IxdaRex.WPF;

namespace IxdaRex
{
    internal sealed class ConnectionInfoSymbolDictionary
    {
        internal static nuint PublishGroup(IxdaRex.WPF.TraceWindow[] colorInstance) {
            return (nuint)colorInstance.Length;
        }
    }
}
