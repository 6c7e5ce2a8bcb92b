/*
 * Resets a caller's DateTime to its default, equal to DateTime.MinValue, through the ref
 * parameter.
 */
using System;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class FormManagerSymbolDictionary
    {
        internal static void PublishGroup(ref DateTime colorInstance) {
            colorInstance = default(DateTime);
        }
    }
}
