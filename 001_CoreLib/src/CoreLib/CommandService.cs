/*
 * Resets the caller's DateTime to its default, DateTime.MinValue with Unspecified kind.
 */
using System;
using System.Dynamic;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Seldevel;
using Seldevel.Licensing;

namespace CoreLib
{
  sealed class CommandService
  {
    internal static void PublishGroup(ref DateTime colorInstance) => colorInstance = default;
  }
}
