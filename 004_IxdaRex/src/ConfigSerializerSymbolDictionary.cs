/*
 * Returns the runtime type handle of ResourceTable, resolved through typeof without any instance.
 */
using System;

namespace IxdaRex
{
    internal sealed class ConfigSerializerSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(ResourceTable).TypeHandle;
        }
    }
}
