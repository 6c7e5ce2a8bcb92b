/*
 * Allocates a string array of the given length with every element null.
 */
namespace WebInterface
{
    internal sealed class StreamStreamSymbolDictionary
    {
        internal static string[] PublishGroup(int length)
        {
            return new string[length];
        }
    }
}
