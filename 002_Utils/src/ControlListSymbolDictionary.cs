/*
 * Concatenates an array of strings, treating null elements as empty strings.
 */
namespace Utils
{
    internal sealed class ControlListSymbolDictionary
    {
        internal static string PublishGroup(string[] values)
        {
            return string.Concat(values);
        }
    }
}
