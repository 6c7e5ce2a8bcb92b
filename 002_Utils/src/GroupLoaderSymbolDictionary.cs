/*
 * Holds one shared static byte array, which stays null until it is assigned.
 */
namespace Utils
{
    internal sealed class GroupLoaderSymbolDictionary
    {
        internal static byte[] colorInstance;
    }
}
