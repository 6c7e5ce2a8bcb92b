/*
 * Overwrites a caller's TaskAwaiter<IBaseConfiguration[]> with its default value through the ref
 * parameter, so the caller's variable itself is reset.
 */
using IxdaRex.WPF;
using Seldevel.Settings;
using System.Runtime.CompilerServices;
using System.Windows;

namespace IxdaRex
{
    internal sealed class DialogFactorySymbolDictionary
    {
        internal static void PublishGroup(ref TaskAwaiter<IBaseConfiguration[]> colorInstance) {
            colorInstance = default(TaskAwaiter<IBaseConfiguration[]>);
        }
    }
}
