using System;
using System.Net;

namespace Utils
{
    /// <summary>
    /// An IP mask that an alert binds to: an address with a prefix length ("10.0.0.0/8"), an
    /// address with wildcard octets ("192.168.*.*"), or a single address.
    /// </summary>
    public class EmulatorConverterSymbolDictionary
    {
        readonly string text;
        readonly byte[] network;
        readonly int prefixLength;

        EmulatorConverterSymbolDictionary(string text, byte[] network, int prefixLength)
        {
            this.text = text;
            this.network = network;
            this.prefixLength = prefixLength;
        }

        /// <summary>
        /// Parses a mask; text that is not a mask throws FormatException.
        /// </summary>
        public static EmulatorConverterSymbolDictionary FromString(string mask)
        {
            var trimmed = (mask ?? throw new FormatException("Empty IP mask")).Trim();
            var slash = trimmed.IndexOf('/');
            if (slash >= 0)
            {
                var address = IPAddress.Parse(trimmed.Substring(0, slash));
                int length = int.Parse(trimmed.Substring(slash + 1));
                var bytes = address.GetAddressBytes();
                if (length < 0 || length > bytes.Length * 8)
                    throw new FormatException("Bad prefix length in IP mask " + mask);
                return new EmulatorConverterSymbolDictionary(trimmed, bytes, length);
            }
            if (trimmed.Contains("*"))
            {
                var octets = trimmed.Split('.');
                if (octets.Length != 4)
                    throw new FormatException("Bad IP mask " + mask);
                var bytes = new byte[4];
                int length = 0;
                for (int i = 0; i < 4; i++)
                {
                    if (octets[i] == "*")
                        continue;
                    if (length != i * 8)
                        throw new FormatException("Bad IP mask " + mask);
                    bytes[i] = byte.Parse(octets[i]);
                    length += 8;
                }
                return new EmulatorConverterSymbolDictionary(trimmed, bytes, length);
            }
            var single = IPAddress.Parse(trimmed).GetAddressBytes();
            return new EmulatorConverterSymbolDictionary(trimmed, single, single.Length * 8);
        }

        /// <summary>
        /// True when the address lies inside the mask.
        /// </summary>
        public bool IsIPInMask(IPAddress address)
        {
            if (address == null)
                return false;
            if (address.IsIPv4MappedToIPv6 && network.Length == 4)
                address = address.MapToIPv4();
            var bytes = address.GetAddressBytes();
            if (bytes.Length != network.Length)
                return false;
            for (int bit = 0; bit < prefixLength; bit++)
            {
                int mask = 0x80 >> (bit % 8);
                if ((bytes[bit / 8] & mask) != (network[bit / 8] & mask))
                    return false;
            }
            return true;
        }

        public override string ToString() => text;
    }
}
