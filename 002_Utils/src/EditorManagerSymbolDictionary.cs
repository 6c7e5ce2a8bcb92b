/*
 * Returns the runtime type handle of ushort (System.UInt16).
 */
using System;

namespace Utils
{
    internal sealed class EditorManagerSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(ushort).TypeHandle;
        }
    }
}
