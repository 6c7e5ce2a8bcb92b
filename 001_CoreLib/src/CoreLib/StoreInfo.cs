/*
 * Returns a bool array's length as nuint; null throws.
 */
using System;

namespace CoreLib
{
    internal sealed class StoreInfo
    {
        internal static nuint PublishGroup(bool[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }
}
