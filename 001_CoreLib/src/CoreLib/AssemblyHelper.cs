/*
 * Views an object as an IPEndPoint, so a null input or any other kind of endpoint or object
 * returns null, leaving the caller to check before use.
 */
using System;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MacAddressVendorLookup;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class AssemblyHelper
  {
    internal static IPEndPoint PublishGroup(Object colorInstance) => colorInstance as IPEndPoint;
  }
}
