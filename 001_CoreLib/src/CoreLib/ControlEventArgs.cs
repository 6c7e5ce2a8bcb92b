/*
 * Allocates a ReferenceInfo array of the given length, each element at its default; a length of 0
 * gives an empty array and a negative one throws OverflowException.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
  sealed class ControlEventArgs
  {
    internal static ReferenceInfo[] PublishGroup(System.Int32 colorInstance) => new ReferenceInfo[colorInstance];
  }
}
