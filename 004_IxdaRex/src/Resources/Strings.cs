namespace IxdaRex
{
    /// <summary>
    /// The program's own string table. Its numbered entries are hidden strings whose data is absent:
    /// each reads as a placeholder made from its number alone. Its entries with readable names are
    /// in their plainest form, each entry's text is its own name.
    /// </summary>
    internal static class Strings
    {
        internal const string AddinContextQueue_Multipleconsumershavelockedqueue = nameof(AddinContextQueue_Multipleconsumershavelockedqueue);
        internal const string AddinContextQueue_Multipleconsumers_swapedqueuesonadd = nameof(AddinContextQueue_Multipleconsumers_swapedqueuesonadd);
        internal const string PluginTable_SendPacketOverICMP_Error_sending_ICMP_packet_to_0_lastErrorCode_sizeOfStruct_1 = nameof(PluginTable_SendPacketOverICMP_Error_sending_ICMP_packet_to_0_lastErrorCode_sizeOfStruct_1);
        internal const string DoNotBindToInterface = nameof(DoNotBindToInterface);
        internal const string IcmpSendEcho2_FailedToSend = nameof(IcmpSendEcho2_FailedToSend);
        internal const string Icmp_UnexpectedReplyStatus_0 = nameof(Icmp_UnexpectedReplyStatus_0);
        internal const string NetworkInterfaceDoesNotSupport_IPv4 = nameof(NetworkInterfaceDoesNotSupport_IPv4);
        internal const string NetworkInterfaceDoesNotSupport_IPv6 = nameof(NetworkInterfaceDoesNotSupport_IPv6);
        internal const string UnknownNetworkInterface = nameof(UnknownNetworkInterface);
        internal const string UnsupportedAddressFamily = nameof(UnsupportedAddressFamily);
        internal const string VectorConverter_Average_icmpCollectionCountNotZero = nameof(VectorConverter_Average_icmpCollectionCountNotZero);

        internal static string PublishGroup38 => Hidden(38);
        internal static string PublishGroup49 => Hidden(49);
        internal static string PublishGroup69 => Hidden(69);
        internal static string PublishGroup70 => Hidden(70);
        internal static string PublishGroup71 => Hidden(71);
        internal static string PublishGroup72 => Hidden(72);
        internal static string PublishGroup73 => Hidden(73);
        internal static string PublishGroup74 => Hidden(74);
        internal static string PublishGroup75 => Hidden(75);
        internal static string PublishGroup76 => Hidden(76);
        internal static string PublishGroup78 => Hidden(78);
        internal static string PublishGroup79 => Hidden(79);
        internal static string PublishGroup81 => Hidden(81);
        internal static string PublishGroup82 => Hidden(82);
        internal static string PublishGroup83 => Hidden(83);
        internal static string PublishGroup84 => Hidden(84);
        internal static string PublishGroup87 => Hidden(87);
        internal static string PublishGroup88 => Hidden(88);
        internal static string PublishGroup90 => Hidden(90);
        internal static string PublishGroup91 => Hidden(91);
        internal static string PublishGroup92 => Hidden(92);
        internal static string PublishGroup93 => Hidden(93);
        internal static string PublishGroup95 => Hidden(95);
        internal static string PublishGroup96 => Hidden(96);
        internal static string PublishGroup97 => Hidden(97);
        internal static string PublishGroup98 => Hidden(98);
        internal static string PublishGroup99 => Hidden(99);
        internal static string PublishGroup100 => Hidden(100);
        internal static string PublishGroup101 => Hidden(101);
        internal static string PublishGroup104 => Hidden(104);
        internal static string PublishGroup105 => Hidden(105);
        internal static string PublishGroup106 => Hidden(106);
        internal static string PublishGroup107 => Hidden(107);
        internal static string PublishGroup108 => Hidden(108);
        internal static string PublishGroup109 => Hidden(109);
        internal static string PublishGroup110 => Hidden(110);
        internal static string PublishGroup112 => Hidden(112);
        internal static string PublishGroup115 => Hidden(115);
        internal static string PublishGroup116 => Hidden(116);
        internal static string PublishGroup117 => Hidden(117);

        private static string Hidden(int id)
        {
            return "Strings#" + id;
        }
    }
}
