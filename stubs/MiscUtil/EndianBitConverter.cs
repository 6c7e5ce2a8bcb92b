// Stand-in for MiscUtil's EndianBitConverter (not served by any registry): the one conversion the
// program calls, done by the framework's BinaryPrimitives.
using System;
using System.Buffers.Binary;

namespace MiscUtil.Conversion
{
    public class EndianBitConverter
    {
        public static EndianBitConverter Big { get; } = new EndianBitConverter();

        public ushort ToUInt16(byte[] value, int startIndex)
        {
            return BinaryPrimitives.ReadUInt16BigEndian(value.AsSpan(startIndex, 2));
        }
    }
}
