/*
 * Returns the RuntimeTypeHandle of ClrMD's ClrThread type, fixed at compile time through typeof,
 * without needing an instance.
 */
using System;
using Microsoft.Diagnostics.Runtime;

namespace IxdaRex
{
    internal sealed class NetworkCollectionSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(ClrThread).TypeHandle;
        }
    }
}
