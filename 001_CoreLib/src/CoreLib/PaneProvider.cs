using System;

namespace CoreLib
{
    internal sealed class PaneProvider
    {
        /// <summary>
        /// True when the first date is later or equal; only ticks are compared.
        /// </summary>
        internal static bool PublishGroup(DateTime colorInstance, DateTime nextAddress) => colorInstance >= nextAddress;
    }
}
