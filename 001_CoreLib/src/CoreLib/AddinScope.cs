/*
 * Allocates a SampleSetMessageData array of the given length; a negative length throws
 * OverflowException.
 */
using System;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
  sealed class AddinScope
  {
    internal static SampleSetMessageData[] PublishGroup(Int32 colorInstance) { return new SampleSetMessageData[colorInstance]; }
  }
}
