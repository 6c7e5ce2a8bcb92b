using System.IO;

namespace CoreLib
{
    /// <summary>
    /// The header of a PP2 file. It is written uncompressed: the file ID, the header text, the
    /// version (hundredths, 4.10 as 410) and the compression flag. Files older than 4.10 carry
    /// the target's address and name in it.
    /// </summary>
    public class SelectionInfo
    {
        public byte FileId { get; set; }

        public string HeaderString { get; set; }

        public decimal FileVersion { get; set; }

        public bool IsCompressed { get; set; }

        public void QuoteDrive(BinaryWriter writer)
        {
            writer.Write(FileId);
            ConditionStream.AllocateFile(writer, HeaderString);
            writer.Write((int)(FileVersion * 100));
            writer.Write(IsCompressed);
        }

        public static SelectionInfo PublishGroup(BinaryReader reader, out string targetIP, out string targetName)
        {
            var header = new SelectionInfo
            {
                FileId = reader.ReadByte(),
                HeaderString = ConditionStream.NavigateControl(reader),
                FileVersion = reader.ReadInt32() / 100m,
                IsCompressed = reader.ReadBoolean(),
            };
            targetIP = targetName = null;
            if (header.FileVersion < 4.10m)
            {
                targetIP = ConditionStream.NavigateControl(reader);
                targetName = ConditionStream.NavigateControl(reader);
            }
            return header;
        }
    }
}
