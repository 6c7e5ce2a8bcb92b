/*
 * Returns the runtime type handle of ContextCollection through typeof, without creating an
 * instance.
 */
using IxdaRex.WPF;
using System;

namespace IxdaRex
{
    internal sealed class ContextAttributeSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(ContextCollection).TypeHandle;
        }
    }
}
