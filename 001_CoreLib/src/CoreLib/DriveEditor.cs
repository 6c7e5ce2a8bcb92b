/*
 * Reports whether two MagHubConfigUrl values compare equal with the == operator.
 */
using System;
using System.Runtime.CompilerServices;
using MagHubShared;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Seldevel.Model;

namespace CoreLib
{
  sealed class DriveEditor
  {
    internal static Boolean PublishGroup(MagHubConfigUrl colorInstance,MagHubConfigUrl nextAddress)=> colorInstance == nextAddress;
  }
}
