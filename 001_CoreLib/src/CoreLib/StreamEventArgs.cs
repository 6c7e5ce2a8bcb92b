using System.Collections.Generic;
using MagHubShared;

namespace CoreLib
{
    internal sealed class StreamEventArgs
    {
        /// <summary>
        /// Looks the ping type up by ID; an unknown ID throws KeyNotFoundException.
        /// </summary>
        internal static GenericPacketType PublishGroup(Dictionary<string, GenericPacketType> colorInstance, string nextAddress) => colorInstance[nextAddress];
    }
}
