/*
 * Tests two TimeSpan values for equality by tick count, e.g. 60 seconds equals 1 minute.
 */
using System;
using System.Collections.Concurrent;
using System.Security;

namespace IxdaRex
{
    internal sealed class DialogScope
    {
        internal static bool PublishGroup(TimeSpan colorInstance, TimeSpan nextAddress) {
            return colorInstance == nextAddress;
        }
    }
}
