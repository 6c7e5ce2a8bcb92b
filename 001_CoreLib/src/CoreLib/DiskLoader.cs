/*
 * Casts an object to a delegate that handles an Exception; null stays null, and an object that is
 * no such delegate throws InvalidCastException.
 */
using System;
using System.IO.Compression;
using MagHubShared;
using Newtonsoft.Json;
using MagHubShared.Messaging.Messages.SentinelMessages;
using ICSharpCode.SharpZipLib.Zip;
using MacAddressVendorLookup;

namespace CoreLib
{
  sealed class DiskLoader
  {
    internal static Action<Exception> PublishGroup(Object colorInstance) => (Action<Exception>)colorInstance;
  }
}
