/*
 * Returns the runtime type handle of byte (System.Byte).
 */
using System;

namespace Utils
{
    internal sealed class AssemblyInvokerSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(byte).TypeHandle;
        }
    }
}
