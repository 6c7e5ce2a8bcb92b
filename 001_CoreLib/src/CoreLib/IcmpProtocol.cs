/*
 * Builds raw ICMP messages for IPv4 and IPv6, and holds the header sizes and type codes used with
 * them. Each packet class writes an 8-byte header followed by its Data into a new byte array. Only
 * the IPv4 class computes and stores a checksum, taken over the whole finished buffer. The enums
 * give the byte written into the type field.
 */
namespace CoreLib
{
    using System;

    /// <summary>
    /// Constants and structs needed for the API
    /// </summary>
    public static class IcmpProtocol
    {
        public const short IcmpHeaderLength = 8;
        public const byte DefaultPayloadLength = 32;
        public const short Ipv4HeaderLength = 20;
        /// <summary>
        /// Equals Ipv4HeaderLength plus IcmpHeaderLength (20 + 8).
        /// </summary>
        public const short Ipv4PacketHeaderLength = 28;
        public const short Ipv6PseudoHeaderLength = 48;
        public const short Ipv6HeaderLength = 40;
        /// <summary>
        /// Equals Ipv6HeaderLength plus Icmpv6HeaderLength (40 + 8).
        /// </summary>
        public const short Ipv6PacketHeaderLength = 48;
        public const short Icmpv6HeaderLength = 8;

        public class Icmpv6Packet
        {
            public Icmpv6Type Type;
            public byte Code;
            public ushort Checksum;
            public ushort Identifier;
            public ushort SequenceNumber;
            public byte[] Data;

            public byte[] ToBytes()
            {
                // Data must be non-null; its bytes start at offset 8, after type (0), code (1),
                // checksum (2-3), identifier (4-5) and sequence number (6-7).
                byte[] buffer = new byte[8 + this.Data.Length];
                buffer[0] = (byte)this.Type;
                buffer[1] = this.Code;
                Buffer.BlockCopy(this.Data, 0, buffer, 8, this.Data.Length);
                // Identifier and SequenceNumber are written in the byte order BitConverter uses on
                // the running machine.
                Buffer.BlockCopy(BitConverter.GetBytes(this.Identifier), 0, buffer, 4, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(this.SequenceNumber), 0, buffer, 6, 2);
                return buffer;
            }
        }

        public class Icmpv4Packet
        {
            public Icmpv4Type Type;
            public byte Code;
            public ushort Identifier;
            public ushort SequenceNumber;
            public byte[] Data;

            public byte[] ToBytes()
            {
                byte[] buffer = new byte[8 + this.Data.Length];
                buffer[0] = (byte)this.Type;
                buffer[1] = this.Code;
                Buffer.BlockCopy(this.Data, 0, buffer, 8, this.Data.Length);
                Buffer.BlockCopy(BitConverter.GetBytes(this.Identifier), 0, buffer, 4, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(this.SequenceNumber), 0, buffer, 6, 2);
                // The checksum bytes 2-3 are still zero here, so the sum covers the header without
                // any earlier checksum value.
                ulong num = 0L;
                int offset = 0;
                while (offset < (buffer.Length - 1))
                {
                    // Each pair of bytes is read as a 16-bit word in machine byte order and added
                    // into a 64-bit total.
                    num += BitConverter.ToUInt16(buffer, offset);
                    offset += 2;
                }
                // With an odd buffer length, the last byte is added on its own.
                if (offset != buffer.Length)
                {
                    num += buffer[offset];
                }
                // Folds the carries back into 16 bits: a total of 0x2FFFF becomes 0x2 + 0xFFFF =
                // 0x10001, the second fold adds 1 to give 0x10002, and the low 16 bits 0x0002
                // complement to 0xFFFD.
                num = ((num >> 16) + (num & 0xffffL));
                num += (num >> 16);
                Buffer.BlockCopy(BitConverter.GetBytes((ushort)~num), 0, buffer, 2, 2);
                return buffer;
            }
        }
        public enum Icmpv6Type : byte
        {
            DestinationUnreachable = 1,
            PacketTooBig = 2,
            TimeExceeded = 3,
            ParameterProblem = 4,
            EchoRequest = 0x80,
            EchoReply = 0x81,
            MulticastListenerQuery = 130,
            MulticastListenerReport = 0x83,
            MulticastListenerDone = 0x84,
            RouterSolicitation = 0x85,
            RouterAdvertisement = 0x86,
            NeighborSolicitation = 0x87,
            NeighborAdvertisement = 0x88
        }

        /// <summary>
        /// Members are listed out of numeric order; only the explicit values matter when cast to
        /// the type byte.
        /// </summary>
        public enum Icmpv4Type : byte
        {
            EchoReply = 0,
            EchoRequest = 8,
            Timestamp = 13,
            TimestampReply = 14,
            InformationRequest = 15,
            InformationReply = 16,
            Unassigned = 2,
            DestinationUnreachable = 3,
            SourceQuench = 4,
            Redirect = 5,
            TimeExceeded = 11,
            ParameterProblem = 12
        }
    }
}
