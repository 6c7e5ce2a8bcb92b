/*
 * Casts an object to DiskLayout; an explicit cast rather than as means a wrong type surfaces at
 * once as InvalidCastException instead of as a later null dereference.
 */
using System;
using System.IO.Compression;
using MagHubShared;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;
using MacAddressVendorLookup;
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace CoreLib
{
  sealed class AssistantLoader
  {
    internal static DiskLayout PublishGroup(Object colorInstance) { return (DiskLayout)colorInstance; }
  }
}
