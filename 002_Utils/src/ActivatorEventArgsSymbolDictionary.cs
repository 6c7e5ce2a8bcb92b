/*
 * Returns the runtime type handle of float (System.Single).
 */
using System;

namespace Utils
{
    internal sealed class ActivatorEventArgsSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(float).TypeHandle;
        }
    }
}
