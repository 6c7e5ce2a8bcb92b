/*
 * Resets the caller's configured awaiter for an ILicense task to its default through the
 * reference.
 */
using System.Runtime.CompilerServices;
using Seldevel.Licensing;

namespace CoreLib
{
  sealed class ConnectionScope
  {
    internal static void PublishGroup(ref ConfiguredTaskAwaitable<ILicense>.ConfiguredTaskAwaiter colorInstance) => colorInstance = default;
  }
}
