/*
 * Casts an object directly to EventHandler; a delegate of any other type, even one with a matching
 * signature, throws InvalidCastException.
 */
using IxdaRex.WPF;
using System;
using System.Net.NetworkInformation;

namespace IxdaRex
{
    internal sealed class ControlDesignerSymbolDictionary
    {
        internal static EventHandler PublishGroup(object colorInstance)
        {
            return (EventHandler)colorInstance;
        }
    }
}
