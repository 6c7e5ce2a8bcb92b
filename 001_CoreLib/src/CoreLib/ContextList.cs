/*
 * Resets the caller's awaiter for an ICollector task to its default value.
 */
using Seldevel.Controller;
using System.Runtime.CompilerServices;

namespace CoreLib
{
  sealed class ContextList
  {
    internal static void PublishGroup(ref TaskAwaiter<ICollector> colorInstance) =>
      colorInstance = default;
  }
}
