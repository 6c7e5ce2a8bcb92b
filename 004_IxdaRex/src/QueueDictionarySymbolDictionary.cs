/*
 * Casts the object to Action<string>; an incompatible object throws InvalidCastException, and null
 * passes through unchanged.
 */
using System;

namespace IxdaRex
{
    internal sealed class QueueDictionarySymbolDictionary
    {
        internal static Action<string> PublishGroup(object colorInstance)
        {
            return (Action<string>)colorInstance;
        }
    }
}
