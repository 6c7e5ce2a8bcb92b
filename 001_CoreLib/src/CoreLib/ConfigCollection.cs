/*
 * Allocates a Task array of the given length whose slots all start null, to be filled before any
 * are awaited; a negative length throws OverflowException.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MacAddressVendorLookup;
using Newtonsoft.Json;

namespace CoreLib
{
  sealed class ConfigCollection
  {
    internal static Task[] PublishGroup(Int32 colorInstance) { return new Task[colorInstance]; }
  }
}
