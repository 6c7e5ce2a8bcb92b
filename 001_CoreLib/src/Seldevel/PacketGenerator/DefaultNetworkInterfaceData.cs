/*
 * Supplies a fixed ID and DisplayName, each looked up from ViewTree by a numeric key, on a
 * MenuSerializer subclass that holds no state.
 */
namespace Seldevel.PacketGenerator {
    public class DefaultNetworkInterfaceData : CoreLib.MenuSerializer {
        public DefaultNetworkInterfaceData() {
        }
        public string ID { get { return CoreLib.ViewTree.PublishGroup(56958); } }
        public string DisplayName { get { return CoreLib.ViewTree.PublishGroup(56963); } }
    }
}
