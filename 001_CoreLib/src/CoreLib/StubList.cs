/*
 * Converts an object to CommentMessageData with the as operator, so null or any other type returns
 * null instead of throwing.
 */
using Seldevel.ExceptionManagement;

using System;
using System.Diagnostics.CodeAnalysis;
using Seldevel.Settings;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
    internal sealed class StubList
    {
        internal static CommentMessageData PublishGroup(Object colorInstance)
        {
            return colorInstance as CommentMessageData;
        }
    }
}
