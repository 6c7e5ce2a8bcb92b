/*
 * Casts an object to AspectOptions with as, yielding null on mismatch or null input.
 */
using CoreLib;

namespace WebInterface
{
    internal sealed class ActionOptionsSymbolDictionary
    {
        internal static AspectOptions PublishGroup(object value)
        {
            return value as AspectOptions;
        }
    }
}
