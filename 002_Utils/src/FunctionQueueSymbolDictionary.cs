/*
 * Returns the runtime type handle of ulong (System.UInt64).
 */
using System;

namespace Utils
{
    internal sealed class FunctionQueueSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(ulong).TypeHandle;
        }
    }
}
