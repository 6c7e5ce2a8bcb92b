/*
 * Casts an object to a delegate accepting a SentinelClient; a null input stays null, while an
 * object that is no such delegate throws InvalidCastException.
 */
using System;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared;

namespace CoreLib
{
  sealed class AssistantInfo
  {
    internal static Action<MagHubClient.SentinelClient> PublishGroup(Object colorInstance) => (Action<MagHubClient.SentinelClient>)colorInstance;
  }
}
