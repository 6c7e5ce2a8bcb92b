/*
 * Reports whether the first TimeSpan is strictly longer than the second; equal values, e.g. 5s
 * against 5s, give false.
 */
using System;
using System.Windows;

namespace IxdaRex
{
    internal sealed class DockingPaneContext
    {
        internal static bool PublishGroup(TimeSpan colorInstance, TimeSpan nextAddress) {
            return colorInstance > nextAddress;
        }
    }
}
