/*
 * Allocates a ClientSentinelInfo array of the given length with default elements; negative lengths
 * throw OverflowException.
 */
using Seldevel.Controller;

namespace IxdaRex
{
    internal sealed class EmulatorInvokerSymbolDictionary
    {
        internal static Seldevel.Controller.ClientSentinelInfo[] PublishGroup(int colorInstance) {
            return new Seldevel.Controller.ClientSentinelInfo[colorInstance];
        }
    }
}
