/*
 * Resets the caller's awaiter for a SentinelInfo task to its default.
 */
namespace CoreLib
{
  sealed class DeploymentOptions
  {
    internal static void PublishGroup(ref System.Runtime.CompilerServices.TaskAwaiter<MagHubShared.SentinelInfo> colorInstance) => colorInstance = default;
  }
}
