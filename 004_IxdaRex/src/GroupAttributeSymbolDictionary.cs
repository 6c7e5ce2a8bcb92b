/*
 * Returns the runtime type handle of Int32, the same as typeof(int), on every call.
 */
using System;
using System.Diagnostics.Tracing;

namespace IxdaRex
{
    internal sealed class GroupAttributeSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(System.Int32).TypeHandle;
        }
    }
}
