/*
 * Clears the caller's nullable MagHubClientConnectionState, leaving it with no value.
 */
using MagHubClient;

namespace CoreLib
{
  sealed class AssistantInvoker
  {
    internal static void PublishGroup(ref MagHubClient.MagHubClientConnectionState? colorInstance) => colorInstance = default;
  }
}
