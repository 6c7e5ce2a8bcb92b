/*
 * Returns the runtime type handle of VectorFactory, a constant lookup that needs no instance.
 */
using System;

namespace IxdaRex
{
    internal sealed class ComponentListSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(CoreLib.VectorFactory).TypeHandle;
        }
    }
}
