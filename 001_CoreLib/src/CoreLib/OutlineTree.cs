using System;

namespace CoreLib
{
    internal sealed class OutlineTree
    {
        /// <summary>
        /// True when both pointers hold the same address.
        /// </summary>
        internal static bool PublishGroup(IntPtr colorInstance, IntPtr nextAddress) => colorInstance == nextAddress;
    }
}
