/*
 * Casts an object to RemoteLicense, throwing InvalidCastException when the object is of another
 * type.
 */
using System;
using System.Dynamic;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Seldevel.Licensing;

namespace CoreLib
{
  sealed class DockingPaneInvoker
  {
    internal static RemoteLicense PublishGroup(Object colorInstance) => (RemoteLicense)colorInstance;
  }
}
