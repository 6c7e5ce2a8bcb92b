/*
 * Concatenates three strings with +, treating any null operand as an empty string.
 */
namespace WebInterface
{
    internal sealed class NetworkConverterSymbolDictionary
    {
        internal static string PublishGroup(string first, string second, string third)
        {
            return first + second + third;
        }
    }
}
