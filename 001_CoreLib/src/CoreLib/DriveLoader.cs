/*
 * Resets the caller's awaiter for an IPAddress task to its default.
 */
using System.Net;
using System.Runtime.CompilerServices;

namespace CoreLib
{
  sealed class DriveLoader
  {
    internal static void PublishGroup(ref TaskAwaiter<IPAddress> colorInstance) =>
      colorInstance = default;
  }
}
