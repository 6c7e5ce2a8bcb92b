/*
 * Allocates an array of Task<IEnumerable<string>> of the given length; every slot is null until
 * tasks are assigned, and a negative length throws OverflowException.
 */
using IxdaRex.WPF;
using ActiproSoftware.Windows.Controls.Docking;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxdaRex
{
    internal sealed class DockingPaneDictionarySymbolDictionary
    {
        internal static Task<IEnumerable<string>>[] PublishGroup(int colorInstance) {
            return new Task<IEnumerable<string>>[colorInstance];
        }
    }
}
