/*
 * Sets a caller's TaskAwaiter<SessionPersistenceMode> to its default value through the ref
 * parameter, so the caller's variable itself is overwritten rather than a copy.
 */
using Seldevel.Persistence;
using System.Diagnostics.Tracing;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace IxdaRex
{
    internal sealed class ConnectionProviderSymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<SessionPersistenceMode> colorInstance) {
            colorInstance = default(TaskAwaiter<SessionPersistenceMode>);
        }
    }
}
