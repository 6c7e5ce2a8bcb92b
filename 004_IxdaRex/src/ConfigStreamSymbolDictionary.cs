
/*
 * Allocates a ClientSet array of the given length with default elements; a negative length throws
 * OverflowException.
 */
namespace IxdaRex
{
    internal sealed class ConfigStreamSymbolDictionary
    {
        internal static ClientSet[] PublishGroup(int colorInstance) {
            return new ClientSet[colorInstance];
        }
    }
}
