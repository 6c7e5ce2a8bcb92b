/*
 * Resets a List<SampleSetMessageData> enumerator passed by ref to its default value, which is tied
 * to no list, overwriting the caller's enumerator.
 */
using Seldevel.ExceptionManagement;

using System.Collections.Generic;
using Timer = System.Threading.Timer;
using System.Threading;
using Seldevel.Persistence;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
    internal sealed class ResourceStack
    {
        internal static void PublishGroup(ref List<SampleSetMessageData>.Enumerator colorInstance)
        {
            colorInstance = default(List<SampleSetMessageData>.Enumerator);
        }
    }
}
