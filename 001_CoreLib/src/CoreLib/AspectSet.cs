/*
 * Resets the caller's byte-array task awaiter to its default value through the reference.
 */
using System;
using System.Runtime.CompilerServices;

namespace CoreLib
{
  sealed class AspectSet
  {
    internal static void PublishGroup(ref TaskAwaiter<System.Byte[]> colorInstance) => colorInstance = default;
  }
}
