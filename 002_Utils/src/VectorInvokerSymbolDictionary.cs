/*
 * Returns the runtime type handle of long (System.Int64).
 */
using System;

namespace Utils
{
    internal sealed class VectorInvokerSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(long).TypeHandle;
        }
    }
}
