/*
 * Subtracts the second DateTime from the first without regard to Kind, e.g. 10:05 minus 10:00
 * gives +5 minutes, and the reverse gives -5 minutes.
 */
using System;
using System.Diagnostics.Tracing;

namespace IxdaRex
{
    internal sealed class DirectoryTable
    {
        internal static TimeSpan PublishGroup(DateTime colorInstance, DateTime nextAddress) {
            return colorInstance - nextAddress;
        }
    }
}
