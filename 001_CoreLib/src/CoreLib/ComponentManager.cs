/*
 * Allocates a HostMessageData array of the given length with every slot null; a negative length
 * throws OverflowException.
 */
using System;
using MagHubClient;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
  sealed class ComponentManager
  {
    internal static HostMessageData[] PublishGroup(Int32 colorInstance) => new HostMessageData[colorInstance];
  }
}
