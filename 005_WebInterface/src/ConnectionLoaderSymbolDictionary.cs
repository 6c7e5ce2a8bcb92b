/*
 * Tests two strings for ordinal equality with ==; two nulls count as equal.
 */
namespace WebInterface
{
    internal sealed class ConnectionLoaderSymbolDictionary
    {
        internal static bool PublishGroup(string left, string right)
        {
            return left == right;
        }
    }
}
