/*
 * Returns how many AngleSharp mutation records an array holds, as an nuint; a null array throws.
 */
using System;
using AngleSharp.Dom;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
  sealed class ComponentScope
  {
    internal static nuint PublishGroup(IMutationRecord[] colorInstance) => (nuint)colorInstance.Length;
  }
}
