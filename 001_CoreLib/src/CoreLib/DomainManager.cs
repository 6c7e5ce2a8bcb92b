/*
 * Casts an object to a delegate taking a StreamConnectionResult and a SentinelClient; null stays
 * null, and other objects throw InvalidCastException.
 */
using System;
using Seldevel.Controller;
using Seldevel.PacketGenerator;

namespace CoreLib
{
  sealed class DomainManager
  {
    internal static Action<MagHubShared.StreamConnectionResult, MagHubClient.SentinelClient> PublishGroup(object colorInstance) =>
      (Action<MagHubShared.StreamConnectionResult, MagHubClient.SentinelClient>)colorInstance;
  }
}
