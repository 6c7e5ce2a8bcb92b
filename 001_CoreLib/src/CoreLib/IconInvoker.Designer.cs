using System.Threading;

namespace CoreLib
{
    internal sealed class IconInvoker
    {
        internal static Semaphore colorInstance;
    }
}
