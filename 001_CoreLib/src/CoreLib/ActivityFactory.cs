/*
 * Views an object as a StartMessage, yielding null when the object is any other type.
 */
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace CoreLib
{
  sealed class ActivityFactory
  {
    internal static StartMessage PublishGroup(object colorInstance) => colorInstance as StartMessage;
  }
}
