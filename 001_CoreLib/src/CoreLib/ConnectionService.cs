/*
 * Clears the caller's nullable UInt16 so it holds no value.
 */
using System;
using Seldevel.Controller;
using Seldevel.Settings;

namespace CoreLib
{
  sealed class ConnectionService
  {
    internal static void PublishGroup(ref UInt16? colorInstance) { colorInstance = default; }
  }
}
