/*
 * Casts an object to DriveSerializer with as, giving null on mismatch or null input.
 */
using CoreLib;

namespace WebInterface
{
    internal sealed class PaneSerializerSymbolDictionary
    {
        internal static DriveSerializer PublishGroup(object value)
        {
            return value as DriveSerializer;
        }
    }
}
