namespace Seldevel.Data
{
    /// <summary>
    /// Stand-in for the legacy import's hidden string table, whose data is absent: it holds no
    /// text and decodes nothing; each entry reads as a placeholder made from its name alone.
    /// </summary>
    public static class GuidMenu
    {
        public static string PacketCaption4 => "GuidMenu#" + nameof(PacketCaption4);
        public static string PacketCaption10 => "GuidMenu#" + nameof(PacketCaption10);
        public static string PacketCaption11 => "GuidMenu#" + nameof(PacketCaption11);
        public static string PacketCaption12 => "GuidMenu#" + nameof(PacketCaption12);
        public static string PacketCaption13 => "GuidMenu#" + nameof(PacketCaption13);
        public static string PacketCaption14 => "GuidMenu#" + nameof(PacketCaption14);
        public static string PacketCaption16 => "GuidMenu#" + nameof(PacketCaption16);
        public static string DetectorCaption3 => "GuidMenu#" + nameof(DetectorCaption3);
    }
}
