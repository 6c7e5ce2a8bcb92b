/*
 * Views an object as HostMessageData, giving null when it is another type.
 */
using System;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
  sealed class ConfigDictionary
  {
    internal static HostMessageData PublishGroup(Object colorInstance) => colorInstance as HostMessageData;
  }
}
