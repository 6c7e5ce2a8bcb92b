/*
 * Resets the caller's awaiter for a RemoteLicense task to its default, so it stops referring to
 * the task it was awaiting.
 */
using System.Dynamic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Seldevel.Licensing;

namespace CoreLib
{
  sealed class CommandScope
  {
    internal static void PublishGroup(ref TaskAwaiter<RemoteLicense> colorInstance) => colorInstance = default;
  }
}
