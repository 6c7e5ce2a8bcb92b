/*
 * Returns an ExceptionBundleMessageData array's length as nuint; a null array throws
 * NullReferenceException.
 */
using System;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
  sealed class AssemblyProvider
  {
    internal static nuint PublishGroup(ExceptionBundleMessageData[] colorInstance) => (nuint)colorInstance.Length;
  }
}
