/*
 * Returns a PacketInformation array's length as nuint; for example, three elements give 3, and a
 * null array throws NullReferenceException.
 */
using IxdaRex.WPF;

namespace IxdaRex
{
    internal sealed class ConnectionCollection
    {
        internal static nuint PublishGroup(Seldevel.PacketGenerator.PacketInformation[] colorInstance) {
            return (nuint)colorInstance.Length;
        }
    }
}
