using System.Threading;

namespace CoreLib
{
    internal sealed class PluginQueue
    {
        internal static CancellationTokenSource colorInstance;
    }
}
