/*
 * Allocates a SerializableSettings array of the given length with default elements; a negative
 * length throws OverflowException.
 */
using System.Collections.Concurrent;

namespace IxdaRex
{
    internal sealed class FunctionTypeSymbolDictionary
    {
        internal static Seldevel.Common.SerializableSettings[] PublishGroup(int colorInstance) {
            return new Seldevel.Common.SerializableSettings[colorInstance];
        }
    }
}
