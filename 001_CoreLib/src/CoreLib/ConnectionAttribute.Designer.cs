using System.Collections.Generic;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
    internal sealed class ConnectionAttribute
    {
        internal static IEnumerator<BatchUpdateMessage> colorInstance;
    }
}
