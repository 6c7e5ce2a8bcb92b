/*
 * Resets the caller's key-value pair of UInt16 and ViewScope to its default, so the key becomes 0
 * and the value takes ViewScope's default.
 */
using System;
using System.Collections.Generic;
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class AssemblyService
  {
    internal static void PublishGroup(ref KeyValuePair<UInt16, ViewScope> colorInstance) => colorInstance = default;
  }
}
