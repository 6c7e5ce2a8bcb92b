using Seldevel.Common;

namespace Seldevel.NetworkDiscovery
{
    /// <summary>
    /// Each text is looked up once, when the class is first used, by calling the _ extension on a
    /// shared name with an index. Indexes 1 and 7 are not used here.
    /// </summary>
    public static class StringConstants
    {
        public static readonly string BTN_ADD_SELECTED_SUMMARY = "MeldeTec.SubnetMap.IPInfo"._(2);
        public static readonly string BTN_ADD_ALL_SUMMARY      = "MeldeTec.SubnetMap.IPInfo"._(3);
        public static readonly string BTN_OPEN_TARGET          = "MeldeTec.SubnetMap.IPInfo"._(4);
        public static readonly string BTN_EXPORT_CSV           = "MeldeTec.SubnetMap.IPInfo"._(5);
        public static readonly string BTN_RESTART_SCAN         = "MeldeTec.SubnetMap.IPInfo"._(6);
        public static readonly string BTN_START_SCAN           = "MeldeTec.SubnetMap.IPInfo"._(8);
        public static readonly string BTN_STOP_SCAN            = "MeldeTec.SubnetMap.IPInfo"._(9);
        /// <summary>
        /// The discovery method texts come in pairs, a description and then its name, with
        /// consecutive indexes for each protocol.
        /// </summary>
        public static readonly string LABEL_DISCOVERY_METHODS   = "MeldeTec.SubnetMap.IPInfo"._(10);
        public static readonly string PROTO_SUBNET_SCAN_DESC   = "MeldeTec.SubnetMap.IPInfo"._(11);
        public static readonly string PROTO_SUBNET_SCAN_NAME   = "MeldeTec.SubnetMap.IPInfo"._(12);
        public static readonly string PROTO_MDNS_DESC          = "MeldeTec.SubnetMap.IPInfo"._(13);
        public static readonly string PROTO_MDNS_NAME          = "MeldeTec.SubnetMap.IPInfo"._(14);
        public static readonly string PROTO_SSDP_DESC          = "MeldeTec.SubnetMap.IPInfo"._(15);
        public static readonly string PROTO_SSDP_NAME          = "MeldeTec.SubnetMap.IPInfo"._(16);
        public static readonly string PROTO_ARP_DESC           = "MeldeTec.SubnetMap.IPInfo"._(17);
        public static readonly string PROTO_ARP_NAME           = "MeldeTec.SubnetMap.IPInfo"._(18);
        public static readonly string MENU_ITEM_COPY_IP        = "MeldeTec.SubnetMap.IPInfo"._(19);
        public static readonly string MENU_ITEM_COPY_MAC       = "MeldeTec.SubnetMap.IPInfo"._(20);
        public static readonly string MENU_ITEM_COPY_HOSTNAME  = "MeldeTec.SubnetMap.IPInfo"._(21);
        /// <summary>
        /// Alert texts share the same name and index sequence as the buttons, so a new entry needs
        /// an unused index.
        /// </summary>
        public static readonly string ALERT_ENABLE_METHOD_TO_START = "MeldeTec.SubnetMap.IPInfo"._(22);
        public static readonly string ALERT_SELECT_ITEM_TO_TRACE = "MeldeTec.SubnetMap.IPInfo"._(23);
        public static readonly string NEW_SUMMARY_NAME         = "MeldeTec.SubnetMap.IPInfo"._(24);
    }
}
