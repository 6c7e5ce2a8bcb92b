using System;

namespace CoreLib
{
    internal sealed class PaneHelper
    {
        /// <summary>
        /// Compares component by component; true when the first version is lower. A null argument counts as lowest.
        /// </summary>
        internal static bool PublishGroup(Version colorInstance, Version nextAddress) => colorInstance < nextAddress;
    }
}
