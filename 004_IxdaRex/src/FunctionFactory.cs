/*
 * Returns the runtime type handle of string, the same value on each call.
 */
using System;

namespace IxdaRex
{
    internal sealed class FunctionFactory
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(string).TypeHandle;
        }
    }
}
