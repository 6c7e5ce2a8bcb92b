/*
 * Concatenates the string forms of three objects through string.Concat, treating any null argument
 * as empty.
 */
namespace WebInterface
{
    internal sealed class DialogStreamSymbolDictionary
    {
        internal static string PublishGroup(object first, object second, object third)
        {
            return string.Concat(first, second, third);
        }
    }
}
