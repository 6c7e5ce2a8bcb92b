/*
 * Casts an object directly to RegistrySerializer; an incompatible object throws
 * InvalidCastException.
 */
using System;

namespace CoreLib
{
    internal sealed class ProcessList
    {
        internal static RegistrySerializer PublishGroup(Object colorInstance)
        {
            return (RegistrySerializer)colorInstance;
        }
    }
}
