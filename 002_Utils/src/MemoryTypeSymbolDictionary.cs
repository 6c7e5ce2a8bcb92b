/*
 * Holds one shared static string field, which stays null until it is assigned.
 */
namespace Utils
{
    internal sealed class MemoryTypeSymbolDictionary
    {
        internal static string colorInstance;
    }
}
