/*
 * Resets the caller's awaiter for a Boolean-array task to its default value.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace CoreLib
{
  sealed class DiskToken
  {
    internal static void PublishGroup(ref TaskAwaiter<Boolean[]> colorInstance) => colorInstance = default;
  }
}
