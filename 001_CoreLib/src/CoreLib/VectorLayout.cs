/*
 * Casts an object to an Action<SentinelDeletedMessage> delegate; null yields null and incompatible
 * objects throw InvalidCastException.
 */
using System;
using MagHubShared.SessionSyncState;
using MagHubShared.Messaging.Messages.HubMessages;

namespace CoreLib
{
    internal sealed class VectorLayout
    {
        internal static Action<SentinelDeletedMessage> PublishGroup(Object colorInstance)
        {
            return (Action<SentinelDeletedMessage>)colorInstance;
        }
    }
}
