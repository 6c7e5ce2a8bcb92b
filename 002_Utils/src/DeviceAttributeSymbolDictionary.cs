/*
 * Resets the referenced TimeSpan to its default value, TimeSpan.Zero.
 */
using System;

namespace Utils
{
    internal sealed class DeviceAttributeSymbolDictionary
    {
        internal static void PublishGroup(ref TimeSpan value)
        {
            value = default;
        }
    }
}
