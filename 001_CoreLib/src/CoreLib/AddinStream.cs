/*
 * Resets the caller's awaiter for an IPAddress-array task to its default, so it no longer refers
 * to any task.
 */
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace CoreLib
{
  sealed class AddinStream
  {
    internal static void PublishGroup(ref TaskAwaiter<System.Net.IPAddress[]> colorInstance) =>
      colorInstance = default;
  }
}
