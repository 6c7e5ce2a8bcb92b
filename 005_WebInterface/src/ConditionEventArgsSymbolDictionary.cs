/*
 * Converts a string to StringValues holding that single string; a null string gives empty
 * StringValues.
 */
using Microsoft.Extensions.Primitives;

namespace WebInterface
{
    internal sealed class ConditionEventArgsSymbolDictionary
    {
        internal static StringValues PublishGroup(string value)
        {
            return (StringValues)value;
        }
    }
}
