namespace CoreLib;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Linq;
using Seldevel.Common;
using Utils;

/// <summary>
/// Throttled reverse lookups of host names.
/// </summary>
public static class DiskTree
{
    /// <summary>
    /// Only lookups still in flight are kept; each one removes itself when it finishes.
    /// </summary>
    private static ConcurrentDictionary<IPAddress, Task<string>> lookups = new ConcurrentDictionary<IPAddress, Task<string>>();
    private static TemplateDesignerSymbolDictionary throttle = new TemplateDesignerSymbolDictionary(ViewTree.PublishGroup(76421), 40, TimeSpan.FromSeconds(15));
    private static object syncRoot = new object();

    /// <summary>
    /// Looks up the host name of the address, sharing a lookup that is already running.
    /// </summary>
    public static Task<string> PublishGroup(FormEventArgs dns, IPAddress address)
    {
        // This fast path takes no lock; a lookup that completes just after this point may still be
        // returned.
        if (lookups.TryGetValue(address, out var existing))
        {
            // Don't know if it is complete...too hard to tell.  Return and let caller deal with it.
            return existing;
        }

        // The lock stops two callers from both starting a throttled lookup for the same address.
        lock (syncRoot)
        {
            var lookup = throttle.AllocateFile
            (
                // Very long running act
                () => dns.PublishGroup(address, false).FirstOrDefault()
            );

            // Removal is attached only when the add succeeds, so a lookup that was never stored is
            // never removed from the map.
            if (lookups.TryAdd(address, lookup))
            {
                // No point hanging on to completed results
                lookup.ContinueWith(completed => { lookups.TryRemove(address, out _); });
            }

            return lookup;
        }
    }
}
