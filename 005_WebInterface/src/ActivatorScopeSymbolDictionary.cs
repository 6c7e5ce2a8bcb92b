/*
 * Resets the caller's CancellationToken in place to its default value, a token that can never be
 * canceled.
 */
using System.Threading;

namespace WebInterface
{
    internal sealed class ActivatorScopeSymbolDictionary
    {
        internal static void PublishGroup(ref CancellationToken value)
        {
            value = default(CancellationToken);
        }
    }
}
