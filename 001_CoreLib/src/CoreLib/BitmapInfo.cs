/*
 * Joins the string forms of three objects in order; null arguments count as empty, so ("a", null,
 * 3) gives "a3".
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
  sealed class BitmapInfo
  {
    internal static String PublishGroup(Object colorInstance, Object nextAddress, Object rootNode) =>
      String.Concat(colorInstance, nextAddress, rootNode);
  }
}
