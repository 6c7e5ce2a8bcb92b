/*
 * Concatenates the string forms of two objects through a StringBuilder; appending a null object
 * adds nothing, so a null input acts as empty.
 */
using System.Text;

namespace WebInterface
{
    internal sealed class StreamAttributeSymbolDictionary
    {
        internal static string PublishGroup(object first, object second)
        {
            var builder = new StringBuilder();
            builder.Append(first);
            builder.Append(second);
            return builder.ToString();
        }
    }
}
