/*
 * Returns the RuntimeTypeHandle of System.Diagnostics.StackTrace via typeof; it needs no input and
 * captures no stack trace.
 */
using MagHubShared;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.SessionSyncState;
using System;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class RegistryDesigner
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(System.Diagnostics.StackTrace).TypeHandle;
        }
    }
}
