/*
 * Casts an object to FunctionDictionary with as, yielding null on mismatch or null input.
 */
using CoreLib;

namespace WebInterface
{
    internal sealed class IconAttributeSymbolDictionary
    {
        internal static FunctionDictionary PublishGroup(object value)
        {
            return value as FunctionDictionary;
        }
    }
}
