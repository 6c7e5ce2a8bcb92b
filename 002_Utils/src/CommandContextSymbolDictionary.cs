/*
 * Joins three strings in order, treating a null operand as an empty string.
 */
namespace Utils
{
    internal sealed class CommandContextSymbolDictionary
    {
        internal static string PublishGroup(string first, string second, string third)
        {
            return first + second + third;
        }
    }
}
