/*
 * Casts an object directly to an Action delegate; null stays null, while a delegate of another
 * type, even one with the same signature, throws InvalidCastException.
 */
using IxdaRex.WPF;
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class ContextLayoutSymbolDictionary
    {
        internal static System.Action PublishGroup(object colorInstance)
        {
            return (System.Action)colorInstance;
        }
    }
}
