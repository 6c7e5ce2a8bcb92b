/*
 * Casts an object to a delegate accepting an LndRequestMessage; null stays null, and an object
 * that is no such delegate throws InvalidCastException.
 */
using System;
using System.Diagnostics.Contracts;
using System.Reactive;
using System.Reflection.Emit;

namespace CoreLib
{
  sealed class DeviceService
  {
    internal static Action<MagHubShared.Messaging.Messages.MagnetoMessages.LndRequestMessage> PublishGroup(Object colorInstance) =>
      (Action<MagHubShared.Messaging.Messages.MagnetoMessages.LndRequestMessage>)colorInstance;
  }
}
