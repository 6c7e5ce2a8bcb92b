/*
 * Allocates a StackTrace array of the given length, all slots null.
 */
using System;
using System.Diagnostics;

namespace CoreLib
{
  sealed class DiskEventArgs
  {
    internal static StackTrace[] PublishGroup(Int32 colorInstance) => new StackTrace[colorInstance];
  }
}
