/*
 * Returns true when two TimeSpan values differ in tick count; for example one minute and sixty
 * seconds are equal, giving false.
 */
using MagHubShared;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.SessionSyncState;
using System;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class ResourceDesigner
    {
        internal static bool PublishGroup(TimeSpan colorInstance, TimeSpan nextAddress)
        {
            return colorInstance != nextAddress;
        }
    }
}
