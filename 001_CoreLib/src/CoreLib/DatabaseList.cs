/*
 * Resets the caller's SentinelInfo-array task awaiter to its default value.
 */
using System.Runtime.CompilerServices;

namespace CoreLib
{
  sealed class DatabaseList
  {
    internal static void PublishGroup(ref TaskAwaiter<MagHubShared.SentinelInfo[]> colorInstance) => colorInstance = default;
  }
}
