/*
 * Compares two strings character by character; two nulls compare equal.
 */
namespace Utils
{
    internal sealed class ComponentSiteSymbolDictionary
    {
        internal static bool PublishGroup(string left, string right)
        {
            return left == right;
        }
    }
}
