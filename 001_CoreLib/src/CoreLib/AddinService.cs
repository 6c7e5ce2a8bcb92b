/*
 * Casts an object to ConditionService, throwing InvalidCastException when the object is of an
 * unrelated type; unlike an as-conversion it never turns a mismatch into null.
 */
using System;
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MacAddressVendorLookup;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class AddinService
  {
    internal static ConditionService PublishGroup(Object colorInstance) { return (ConditionService)colorInstance; }
  }
}
