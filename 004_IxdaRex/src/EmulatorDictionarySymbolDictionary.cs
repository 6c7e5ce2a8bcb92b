/*
 * Returns the runtime type handle of StoreEventArgs, fixed by typeof for every call.
 */
using System;
using System.Runtime.CompilerServices;

namespace IxdaRex
{
    internal sealed class EmulatorDictionarySymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(StoreEventArgs).TypeHandle;
        }
    }
}
