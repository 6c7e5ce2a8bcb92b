/*
 * Reports whether the first TimeSpan is strictly shorter than the second; equal durations give
 * false.
 */
using System;

namespace IxdaRex
{
    internal sealed class DomainSerializerSymbolDictionary
    {
        internal static bool PublishGroup(TimeSpan colorInstance, TimeSpan nextAddress) {
            return colorInstance < nextAddress;
        }
    }
}
