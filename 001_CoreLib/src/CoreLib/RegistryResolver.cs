/*
 * Resets a ref TaskAwaiter for a task yielding two ints and a SentinelInfo to its default value,
 * an awaiter holding no task reference.
 */
using MagHubShared;
using MagHubShared.SessionSyncState;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Seldevel.Utils;

using StringWriter = System.IO.StringWriter;

namespace CoreLib
{
    internal sealed class RegistryResolver
    {
        internal static void PublishGroup(ref TaskAwaiter<(int finished1, int finished2, SentinelInfo)> colorInstance)
        {
            colorInstance = default(TaskAwaiter<(int finished1, int finished2, SentinelInfo)>);
        }
    }
}
