/*
 * Returns true when the first DateTime is earlier than or equal to the second, so equal values
 * give true.
 */
using System;
using System.Runtime.ExceptionServices;

using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
    internal sealed class VectorResolver
    {
        internal static bool PublishGroup(DateTime colorInstance, DateTime nextAddress)
        {
            return colorInstance <= nextAddress;
        }
    }
}
