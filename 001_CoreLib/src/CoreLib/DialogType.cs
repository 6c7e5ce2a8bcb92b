/*
 * Resets the caller's awaiter for a string task to its default value.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace CoreLib
{
  sealed class DialogType
  {
    internal static void PublishGroup(ref TaskAwaiter<String> colorInstance) => colorInstance = default;
  }
}
