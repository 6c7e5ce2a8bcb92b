namespace CoreLib
{
    internal sealed class DirectoryCollection
    {
        /// <summary>
        /// The CRC-32 (IEEE 802.3, reflected, polynomial 0xEDB88320) of the bytes, as the PP2 file
        /// stores it for its password and process name.
        /// </summary>
        internal static uint QuoteDrive(byte[] colorInstance)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in colorInstance)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
