
/*
 * Allocates a ConnectionContext array of the given length with default elements.
 */
namespace IxdaRex
{
    internal sealed class EmulatorTokenSymbolDictionary
    {
        internal static ConnectionContext[] PublishGroup(int colorInstance) {
            return new ConnectionContext[colorInstance];
        }
    }
}
