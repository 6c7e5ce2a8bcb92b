/*
 * Allocates a float array of the given length, filled with 0; negative lengths throw
 * OverflowException.
 */
namespace IxdaRex
{
    internal sealed class ConnectionSerializerSymbolDictionary
    {
        internal static float[] PublishGroup(int colorInstance) {
            return new float[colorInstance];
        }
    }
}
