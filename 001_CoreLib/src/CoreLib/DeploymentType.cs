/*
 * Wraps a string as a JToken through Newtonsoft's conversion operator, which builds a JValue.
 */
using System;
using MagHubShared;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MacAddressVendorLookup;
using Newtonsoft.Json.Linq;

namespace CoreLib
{
  sealed class DeploymentType
  {
    internal static JToken PublishGroup(String colorInstance) => (JToken)colorInstance;
  }
}
