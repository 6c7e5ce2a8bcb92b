/*
 * Views an object as an AggregateException, giving null for other exceptions, null input or
 * non-exceptions.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace CoreLib
{
  sealed class ContextType
  {
    internal static AggregateException PublishGroup(Object colorInstance) => colorInstance as AggregateException;
  }
}
