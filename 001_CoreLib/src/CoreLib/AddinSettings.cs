/*
 * Clears the caller's nullable int through the reference, leaving it with no value.
 */
using System;
using System.Net.WebSockets;

namespace CoreLib
{
  sealed class AddinSettings
  {
    internal static void PublishGroup(ref Int32? colorInstance) { colorInstance = default; }
  }
}
