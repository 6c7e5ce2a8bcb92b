/*
 * Returns the runtime type handle of double (System.Double).
 */
using System;

namespace Utils
{
    internal sealed class ConfigLayoutSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(double).TypeHandle;
        }
    }
}
