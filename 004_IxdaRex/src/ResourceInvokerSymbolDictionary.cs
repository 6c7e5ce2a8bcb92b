/*
 * Returns the RuntimeTypeHandle of GroupType, fixed at compile time through typeof, without
 * needing an instance.
 */
using System;

namespace IxdaRex
{
    internal sealed class ResourceInvokerSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(GroupType).TypeHandle;
        }
    }
}
