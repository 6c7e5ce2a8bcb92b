/*
 * Returns the length of a HostMessageData array as nuint; a null array throws.
 */
using System;

namespace CoreLib
{
    internal sealed class WindowConverter
    {
        internal static nuint PublishGroup(MagHubShared.Messaging.Messages.SentinelMessages.HostMessageData[] colorInstance)
        {
            return (nuint)colorInstance.Length;
        }
    }
}
