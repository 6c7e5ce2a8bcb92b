/*
 * Resets the caller's awaiter for a CreateNewSessionResultMessage task to its default, so it no
 * longer refers to that task.
 */
using Microsoft.Win32.SafeHandles;
using System.Runtime.CompilerServices;

namespace CoreLib
{
  sealed class DeploymentScope
  {
    internal static void PublishGroup(ref TaskAwaiter<MagHubShared.Messaging.Messages.SentinelMessages.CreateNewSessionResultMessage> colorInstance) =>
      colorInstance = default;
  }
}
