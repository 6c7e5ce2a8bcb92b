/*
 * Returns the runtime type handle of decimal (System.Decimal).
 */
using System;

namespace Utils
{
    internal sealed class DriveTypeSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(decimal).TypeHandle;
        }
    }
}
