/*
 * Views an object as SampleSetMessageData, giving null when it is another type.
 */
using System;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
  sealed class DirectorySerializer
  {
    internal static SampleSetMessageData PublishGroup(Object colorInstance) => colorInstance as SampleSetMessageData;
  }
}
