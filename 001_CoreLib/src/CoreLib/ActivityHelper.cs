/*
 * Joins the string forms of two objects; String.Concat treats a null argument as empty, so
 * Concat(null, 5) gives "5".
 */
using System;
using System.Linq;
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MacAddressVendorLookup;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class ActivityHelper
  {
    internal static String PublishGroup(Object colorInstance, Object nextAddress) { return String.Concat(colorInstance, nextAddress); }
  }
}
