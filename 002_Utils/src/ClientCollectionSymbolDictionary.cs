/*
 * Returns the runtime type handle of DateTime (System.DateTime).
 */
using System;

namespace Utils
{
    internal sealed class ClientCollectionSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(DateTime).TypeHandle;
        }
    }
}
