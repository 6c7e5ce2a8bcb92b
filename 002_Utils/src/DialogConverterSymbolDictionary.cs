/*
 * Concatenates the string forms of two objects, treating null as empty.
 */
namespace Utils
{
    internal sealed class DialogConverterSymbolDictionary
    {
        internal static string PublishGroup(object first, object second)
        {
            return string.Concat(first, second);
        }
    }
}
