/*
 * Compares two ServerProvider instances by passing both to the static
 * ServerProvider.NavigateControl and returning its result unchanged.
 */
using MagHubClient;
using System.Collections.Concurrent;

namespace CoreLib
{
    internal sealed class ResourceCollection
    {
        internal static bool PublishGroup(ServerProvider colorInstance, ServerProvider nextAddress)
        {
            return ServerProvider.NavigateControl(colorInstance, nextAddress);
        }
    }
}
