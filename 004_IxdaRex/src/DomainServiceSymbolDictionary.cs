/*
 * Returns the runtime type handle of AssistantQueue, resolved by typeof with no instance.
 */
using System;
using System.Collections.Concurrent;

namespace IxdaRex
{
    internal sealed class DomainServiceSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(AssistantQueue).TypeHandle;
        }
    }
}
