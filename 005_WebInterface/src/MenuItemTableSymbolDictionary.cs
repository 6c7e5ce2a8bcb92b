/*
 * Converts StringValues to one string: empty gives null, and several values are joined with
 * commas.
 */
using Microsoft.Extensions.Primitives;

namespace WebInterface
{
    internal sealed class MenuItemTableSymbolDictionary
    {
        internal static string PublishGroup(StringValues value)
        {
            return (string)value;
        }
    }
}
