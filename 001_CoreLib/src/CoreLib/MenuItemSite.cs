using System;

namespace CoreLib
{
    internal sealed class MenuItemSite
    {
        /// <summary>
        /// True when both versions are equal component by component; two nulls count as equal.
        /// </summary>
        internal static bool PublishGroup(Version colorInstance, Version nextAddress) => colorInstance == nextAddress;
    }
}
