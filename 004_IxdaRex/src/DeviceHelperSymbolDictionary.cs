/*
 * Returns a GroupType array's length as nuint; an empty array gives 0, and a null one throws.
 */
using System;
using Topshelf.Builders;

namespace IxdaRex
{
    internal sealed class DeviceHelperSymbolDictionary
    {
        internal static nuint PublishGroup(GroupType[] colorInstance) {
            return (nuint)colorInstance.Length;
        }
    }
}
