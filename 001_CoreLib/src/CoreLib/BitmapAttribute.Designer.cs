using Seldevel.PacketGenerator;

namespace CoreLib
{
    internal sealed class BitmapAttribute
    {
        internal static NetworkInterfaceData colorInstance;
    }
}
