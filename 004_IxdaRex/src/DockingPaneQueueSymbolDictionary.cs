/*
 * Casts an object directly to ImageStream; null passes through as null, while any other type
 * throws InvalidCastException at the call.
 */
using IxdaRex.WPF.Helpers;
using ActiproSoftware.Windows.Controls.Docking;
using System.Collections.Concurrent;

namespace IxdaRex
{
    internal sealed class DockingPaneQueueSymbolDictionary
    {
        internal static ImageStream PublishGroup(object colorInstance)
        {
            return (ImageStream)colorInstance;
        }
    }
}
