/*
 * Sets a caller's nullable TimeSpan to null, the default of TimeSpan?, through the ref parameter.
 */
using IxdaRex.WPF;
using System;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class DialogOptionsSymbolDictionary
    {
        internal static void PublishGroup(ref TimeSpan? colorInstance) {
            colorInstance = default(TimeSpan?);
        }
    }
}
