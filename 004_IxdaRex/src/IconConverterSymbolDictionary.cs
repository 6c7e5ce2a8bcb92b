/*
 * Returns the runtime type handle of the non-generic IComparer interface through typeof; it
 * identifies the interface itself, needs no implementing instance, and is identical on every call.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class IconConverterSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(System.Collections.IComparer).TypeHandle;
        }
    }
}
