/*
 * Supplies the runtime type handle of AspectTree without needing any instance of it.
 */
using System;
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace CoreLib
{
  sealed class AspectSettings
  {
    internal static RuntimeTypeHandle PublishGroup() => typeof(AspectTree).TypeHandle;
  }
}
