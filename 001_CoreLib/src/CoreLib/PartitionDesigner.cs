using Seldevel.PacketGenerator;

namespace CoreLib
{
    internal sealed class PartitionDesigner
    {
        /// <summary>
        /// A new array of the given length.
        /// </summary>
        internal static PacketInformation[] PublishGroup(int colorInstance) => new PacketInformation[colorInstance];
    }
}
