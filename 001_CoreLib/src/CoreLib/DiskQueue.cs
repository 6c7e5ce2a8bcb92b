/*
 * Returns how many SampleSetMessageData entries an array holds as an nuint; an empty array gives 0
 * and null throws NullReferenceException.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection.Emit;
using System.Threading;
using Monitor = System.Threading.Monitor;

namespace CoreLib
{
  sealed class DiskQueue
  {
    internal static nuint PublishGroup(MagHubShared.Messaging.Messages.SentinelMessages.SampleSetMessageData[] colorInstance) => (nuint)colorInstance.Length;
  }
}
