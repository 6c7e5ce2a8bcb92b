/*
 * Views an object as a TraceIntervalMessage, returning null for null input or any other type.
 */
using System.Security.Cryptography;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MailKit.Search;

namespace CoreLib
{
  sealed class DockingPaneSite
  {
    internal static TraceIntervalMessage PublishGroup(object colorInstance) => colorInstance as TraceIntervalMessage;
  }
}
