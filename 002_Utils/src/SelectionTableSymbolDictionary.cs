/*
 * Returns the runtime type handle of int (System.Int32).
 */
using System;

namespace Utils
{
    internal sealed class SelectionTableSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(int).TypeHandle;
        }
    }
}
