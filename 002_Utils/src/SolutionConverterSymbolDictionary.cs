/*
 * Allocates a byte array of the given length, with every byte zero.
 */
namespace Utils
{
    internal sealed class SolutionConverterSymbolDictionary
    {
        internal static byte[] PublishGroup(int count)
        {
            return new byte[count];
        }
    }
}
