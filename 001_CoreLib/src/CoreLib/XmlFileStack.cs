/*
 * Returns true when the first TimeSpan is at least the second, so equal values give true.
 */
using System;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class XmlFileStack
    {
        internal static bool PublishGroup(TimeSpan colorInstance, TimeSpan nextAddress)
        {
            return colorInstance >= nextAddress;
        }
    }
}
