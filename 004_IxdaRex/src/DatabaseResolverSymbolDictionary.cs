/*
 * Resets a caller's ConfiguredTaskAwaiter for an ILicense task to its default value through the
 * ref parameter, replacing whatever awaiter it held.
 */
using Seldevel.Licensing;
using System.Runtime.CompilerServices;

namespace IxdaRex
{
    internal sealed class DatabaseResolverSymbolDictionary
    {
        internal static void PublishGroup(ref ConfiguredTaskAwaitable<ILicense>.ConfiguredTaskAwaiter colorInstance) {
            colorInstance = default(ConfiguredTaskAwaitable<ILicense>.ConfiguredTaskAwaiter);
        }
    }
}
