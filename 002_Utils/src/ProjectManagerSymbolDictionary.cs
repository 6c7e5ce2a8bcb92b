/*
 * Returns the runtime type handle of uint (System.UInt32).
 */
using System;

namespace Utils
{
    internal sealed class ProjectManagerSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(uint).TypeHandle;
        }
    }
}
