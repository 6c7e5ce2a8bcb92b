/*
 * Casts an object directly to Exception; null stays null, and a non-exception object throws
 * InvalidCastException.
 */
using IxdaRex.WPF;
using System;
using System.Windows;

namespace IxdaRex
{
    internal sealed class ConfigOptions
    {
        internal static System.Exception PublishGroup(object colorInstance)
        {
            return (System.Exception)colorInstance;
        }
    }
}
