/*
 * Returns the runtime type handle of short (System.Int16).
 */
using System;

namespace Utils
{
    internal sealed class SelectionSerializerSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(short).TypeHandle;
        }
    }
}
