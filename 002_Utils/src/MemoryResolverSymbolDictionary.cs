/*
 * Concatenates the string forms of three objects in order, treating null as empty.
 */
namespace Utils
{
    internal sealed class MemoryResolverSymbolDictionary
    {
        internal static string PublishGroup(object first, object second, object third)
        {
            return string.Concat(first, second, third);
        }
    }
}
