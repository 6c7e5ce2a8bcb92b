/*
 * Resets a caller's TaskAwaiter<IEnumerable<ClientSentinelInfo>> to its default value through the
 * ref parameter; the caller's variable itself is overwritten, so any awaiter it held is no longer
 * reachable through it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Security.RightsManagement;

namespace IxdaRex
{
    internal sealed class EditorContextSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<IEnumerable<Seldevel.Controller.ClientSentinelInfo>> colorInstance) {
            colorInstance = default(TaskAwaiter<IEnumerable<Seldevel.Controller.ClientSentinelInfo>>);
        }
    }
}
