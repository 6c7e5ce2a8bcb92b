/*
 * Resets the caller's TimeSpan to zero through the reference parameter.
 */
using System;

namespace CoreLib
{
  sealed class ConnectionList
  {
    internal static void PublishGroup(ref TimeSpan colorInstance) => colorInstance = default;
  }
}
