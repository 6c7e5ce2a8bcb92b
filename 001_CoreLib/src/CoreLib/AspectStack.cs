/*
 * Reports whether the first DateTimeOffset is earlier, comparing instants so differing offsets do
 * not matter.
 */
using System;
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace CoreLib
{
  sealed class AspectStack
  {
    internal static bool PublishGroup(DateTimeOffset colorInstance, DateTimeOffset nextAddress) => colorInstance < nextAddress;
  }
}
