/*
 * Resets the caller's configured Boolean task awaiter to its default through the reference
 * parameter.
 */
using System;
using System.Runtime.CompilerServices;

namespace CoreLib
{
  sealed class AssemblyContext
  {
    internal static void PublishGroup(ref ConfiguredTaskAwaitable<Boolean>.ConfiguredTaskAwaiter colorInstance) => colorInstance = default;
  }
}
