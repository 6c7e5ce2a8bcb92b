/*
 * Allocates an object array of count elements, all of them null.
 */
namespace Utils
{
    internal sealed class MethodScopeSymbolDictionary
    {
        internal static object[] PublishGroup(int count)
        {
            return new object[count];
        }
    }
}
