/*
 * Allocates a zero-filled byte array of the given length; a negative length throws.
 */
namespace WebInterface
{
    internal sealed class NetworkHelperSymbolDictionary
    {
        internal static byte[] PublishGroup(int length)
        {
            return new byte[length];
        }
    }
}
