/*
 * Casts an object to MenuLoader with as, giving null on mismatch or null.
 */
using CoreLib;

namespace WebInterface
{
    internal sealed class BuilderTokenSymbolDictionary
    {
        internal static MenuLoader PublishGroup(object value)
        {
            return value as MenuLoader;
        }
    }
}
