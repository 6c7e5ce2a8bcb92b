/*
 * Returns the runtime type handle of ProcessManager, obtained through typeof.
 */
using System;

namespace IxdaRex
{
    internal sealed class FormSerializerSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(ProcessManager).TypeHandle;
        }
    }
}
