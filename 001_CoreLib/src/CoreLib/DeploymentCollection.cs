/*
 * Returns how many SerializableSettings entries an array holds, widened to an nuint; the cast
 * never fails because array lengths are non-negative, but a null array throws.
 */
using System;
using System.IO.Compression;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib.Zip;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Seldevel.Common;
using Seldevel.Settings;

namespace CoreLib
{
  sealed class DeploymentCollection
  {
    internal static nuint PublishGroup(SerializableSettings[] colorInstance) => (nuint)colorInstance.Length;
  }
}
