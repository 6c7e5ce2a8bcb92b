using Seldevel.PacketGenerator;

namespace CoreLib
{
    internal sealed class ComponentStream
    {
        internal static QueueList colorInstance;
    }
}
