using Seldevel.PacketGenerator;

namespace CoreLib
{
    internal sealed class ActivityDictionary
    {
        internal static PacketInformation colorInstance;
    }
}
