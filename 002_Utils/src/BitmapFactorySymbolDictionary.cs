/*
 * Allocates a string array of count elements, all of them null.
 */
namespace Utils
{
    internal sealed class BitmapFactorySymbolDictionary
    {
        internal static string[] PublishGroup(int count)
        {
            return new string[count];
        }
    }
}
