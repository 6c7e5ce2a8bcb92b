/*
 * Casts an object to an Action<AdminSessionAppropriationMessage> delegate so callers can invoke it
 * with that message type.
 */
using MagHubShared;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.SessionSyncState;
using System;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace CoreLib
{
    internal sealed class ReferenceEditor
    {
        /// <summary>
        /// Null passes through as null; an object of any incompatible type throws
        /// InvalidCastException.
        /// </summary>
        internal static Action<AdminSessionAppropriationMessage> PublishGroup(object colorInstance)
        {
            return (Action<AdminSessionAppropriationMessage>)colorInstance;
        }
    }
}
