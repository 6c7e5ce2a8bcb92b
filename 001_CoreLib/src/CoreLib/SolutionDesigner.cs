/*
 * Compares two MethodBase values with the == operator MethodBase defines, so two references to the
 * same method compare equal, and two nulls also give true.
 */
using MagHubShared;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.SessionSyncState;
using Newtonsoft.Json;
using System.Reflection;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class SolutionDesigner
    {
        internal static bool PublishGroup(MethodBase colorInstance, MethodBase nextAddress)
        {
            return colorInstance == nextAddress;
        }
    }
}
