/*
 * Allocates a char array of count elements, each one '\0'.
 */
namespace Utils
{
    internal sealed class CommandSymbolDictionary
    {
        internal static char[] PublishGroup(int count)
        {
            return new char[count];
        }
    }
}
