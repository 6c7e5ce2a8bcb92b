/*
 * Returns the runtime type handle of string (System.String).
 */
using System;

namespace Utils
{
    internal sealed class ToolbarServiceSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(string).TypeHandle;
        }
    }
}
