/*
 * Allocates a uint array of the given length, with every element zero.
 */
namespace Utils
{
    internal sealed class TemplateSymbolDictionary
    {
        internal static uint[] PublishGroup(int count)
        {
            return new uint[count];
        }
    }
}
