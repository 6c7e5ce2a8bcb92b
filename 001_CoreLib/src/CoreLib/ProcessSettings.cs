/*
 * Overwrites a ConfiguredTaskAwaiter<string> passed by ref with its default value, so it no longer
 * refers to any task.
 */
using MagHubShared;
using System.Runtime.CompilerServices;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class ProcessSettings
    {
        internal static void PublishGroup(ref ConfiguredTaskAwaitable<string>.ConfiguredTaskAwaiter colorInstance)
        {
            colorInstance = default(ConfiguredTaskAwaitable<string>.ConfiguredTaskAwaiter);
        }
    }
}
