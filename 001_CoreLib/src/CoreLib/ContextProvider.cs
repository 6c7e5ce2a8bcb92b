/*
 * Resets the caller's awaiter for a task yielding ClientSentinelInfo sequences to its default
 * through the reference.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Seldevel.Controller;

namespace CoreLib
{
  sealed class ContextProvider
  {
    internal static void PublishGroup(ref TaskAwaiter<IEnumerable<ClientSentinelInfo>> colorInstance) =>
      colorInstance = default;
  }
}
