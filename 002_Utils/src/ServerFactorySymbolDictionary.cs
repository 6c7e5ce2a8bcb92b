/*
 * Joins two strings, treating a null operand as an empty string.
 */
namespace Utils
{
    internal sealed class ServerFactorySymbolDictionary
    {
        internal static string PublishGroup(string first, string second)
        {
            return first + second;
        }
    }
}
