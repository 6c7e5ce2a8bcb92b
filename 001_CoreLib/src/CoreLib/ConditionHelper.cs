/*
 * Reports whether two Guids hold the same 128-bit value, comparing by value rather than by
 * reference.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace CoreLib
{
  sealed class ConditionHelper
  {
    internal static Boolean PublishGroup(Guid colorInstance, Guid nextAddress) =>
      colorInstance == nextAddress;
  }
}
