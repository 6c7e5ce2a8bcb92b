/*
 * Reports whether the first DateTime is earlier, comparing ticks without regard to Kind.
 */
using System;

namespace IxdaRex
{
    internal sealed class DriveTokenSymbolDictionary
    {
        internal static bool PublishGroup(DateTime colorInstance, DateTime nextAddress) {
            return colorInstance < nextAddress;
        }
    }
}
