using Seldevel.PacketGenerator;

namespace CoreLib
{
    internal sealed class EditorAttribute
    {
        internal static PacketGenInfo colorInstance;
    }
}
