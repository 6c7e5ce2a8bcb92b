/*
 * Views an object as an OperationCanceledException; since the as operator accepts subclasses, a
 * TaskCanceledException also comes through.
 */
using System;
using System.Threading;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using Timer = System.Timers.Timer;

namespace CoreLib
{
  sealed class AssistantEditor
  {
    internal static OperationCanceledException PublishGroup(Object colorInstance) => colorInstance as OperationCanceledException;
  }
}
