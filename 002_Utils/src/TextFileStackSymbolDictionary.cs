/*
 * Returns the string array's length as an unsigned native integer.
 */
namespace Utils
{
    internal sealed class TextFileStackSymbolDictionary
    {
        internal static nuint PublishGroup(string[] values)
        {
            return (nuint) values.Length;
        }
    }
}
