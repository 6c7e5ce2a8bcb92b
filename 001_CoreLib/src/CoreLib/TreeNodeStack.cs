/*
 * Resets a TaskAwaiter<LndRequestAcceptedMessage> passed by ref to its default value, which holds
 * no task, so the caller's variable no longer refers to the awaited task.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using Seldevel.Persistence;
using Timer = System.Threading.Timer;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
    internal sealed class TreeNodeStack
    {
        internal static void PublishGroup(ref TaskAwaiter<LndRequestAcceptedMessage> colorInstance)
        {
            colorInstance = default(TaskAwaiter<LndRequestAcceptedMessage>);
        }
    }
}
