/*
 * Allocates an ExceptionBundleMessageData array of the given length with every slot at its
 * default; a length of 0 gives an empty array and a negative one throws OverflowException.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
  sealed class AddinProvider
  {
    internal static ExceptionBundleMessageData[] PublishGroup(System.Int32 colorInstance) { return new ExceptionBundleMessageData[colorInstance]; }
  }
}
