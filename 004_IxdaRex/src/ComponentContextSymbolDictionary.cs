/*
 * Returns the runtime type handle of WINDOWPLACEMENT; typeof makes it the same on every call.
 */
using System;
using System.Windows;

namespace IxdaRex
{
    internal sealed class ComponentContextSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(IxdaRex.WPF.Helpers.WINDOWPLACEMENT).TypeHandle;
        }
    }
}
