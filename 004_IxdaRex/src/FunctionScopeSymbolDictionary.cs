/*
 * Returns the runtime type handle of ReferenceAttribute, resolved through typeof.
 */
using System;

namespace IxdaRex
{
    internal sealed class FunctionScopeSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(ReferenceAttribute).TypeHandle;
        }
    }
}
