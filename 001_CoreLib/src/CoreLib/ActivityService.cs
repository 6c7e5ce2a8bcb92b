/*
 * Views an object as a SocketException with the as operator, so a null input or any non-socket
 * exception comes back as null rather than throwing.
 */
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MacAddressVendorLookup;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class ActivityService
  {
    internal static System.Net.Sockets.SocketException PublishGroup(object colorInstance) => colorInstance as System.Net.Sockets.SocketException;
  }
}
