/*
 * Resets the caller's awaiter for a string-array task to its default through the reference.
 */
using System;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace CoreLib
{
  sealed class ContextDesigner
  {
    internal static void PublishGroup(ref TaskAwaiter<System.String[]> colorInstance) => colorInstance = default;
  }
}
