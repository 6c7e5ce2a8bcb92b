using System;

namespace CoreLib
{
    internal sealed class FileStack
    {
        /// <summary>
        /// True only when the first date is strictly earlier; only ticks are compared.
        /// </summary>
        internal static bool PublishGroup(DateTime colorInstance, DateTime nextAddress) => colorInstance < nextAddress;
    }
}
