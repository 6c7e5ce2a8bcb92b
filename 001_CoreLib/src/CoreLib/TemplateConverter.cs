/*
 * Allocates a CommentMessageData array of the given length with default slots; a negative length
 * throws OverflowException.
 */
using System.Collections.Concurrent;

using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
    internal sealed class TemplateConverter
    {
        internal static CommentMessageData[] PublishGroup(int colorInstance)
        {
            return new CommentMessageData[colorInstance];
        }
    }
}
