using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    /// <summary>
    /// The reversible steps of the licence-key text form. Each step that changes the bytes has its
    /// partner that undoes it, so a key's text can be parsed back into its fields.
    /// </summary>
    public static class PcitureScopeSymbolDictionary
    {
        const string Base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// XOR with the seed, repeated along the data; applying it twice gives the data back.
        /// </summary>
        public static byte[] DisableDatabase(byte[] data, byte[] seed)
        {
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                result[i] = (byte)(data[i] ^ seed[i % seed.Length]);
            return result;
        }

        /// <summary>
        /// Keyed encode: each byte is XORed with the previous output byte, the first with the key.
        /// </summary>
        public static byte[] FindAssistant(byte key, byte[] data)
        {
            var result = new byte[data.Length];
            byte previous = key;
            for (int i = 0; i < data.Length; i++)
                previous = result[i] = (byte)(data[i] ^ previous);
            return result;
        }

        /// <summary>
        /// Undoes FindAssistant with the same key.
        /// </summary>
        public static byte[] CloseComponent(byte key, byte[] data)
        {
            var result = new byte[data.Length];
            byte previous = key;
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ previous);
                previous = data[i];
            }
            return result;
        }

        /// <summary>
        /// Swaps each pair of neighbouring bytes; its own inverse.
        /// </summary>
        public static byte[] ClearMenuItem(byte[] data)
        {
            var result = (byte[])data.Clone();
            for (int i = 0; i + 1 < result.Length; i += 2)
                (result[i], result[i + 1]) = (result[i + 1], result[i]);
            return result;
        }

        /// <summary>
        /// Base32 (RFC 4648 alphabet, no padding) as ASCII bytes: 10 bytes give 16 characters.
        /// </summary>
        public static byte[] QuoteBookmark(byte[] data)
        {
            var text = new StringBuilder();
            int buffer = 0, bits = 0;
            foreach (var b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    text.Append(Base32Alphabet[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0)
                text.Append(Base32Alphabet[(buffer << (5 - bits)) & 31]);
            return Encoding.ASCII.GetBytes(text.ToString());
        }

        /// <summary>
        /// Undoes QuoteBookmark; a character outside the alphabet throws FormatException.
        /// </summary>
        public static byte[] UncheckPane(byte[] text)
        {
            var result = new System.Collections.Generic.List<byte>();
            int buffer = 0, bits = 0;
            foreach (var c in text)
            {
                int value = Base32Alphabet.IndexOf(char.ToUpperInvariant((char)c));
                if (value < 0)
                    throw new FormatException("Not a Base32 character: " + (char)c);
                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    result.Add((byte)(buffer >> (bits - 8)));
                    bits -= 8;
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Moves each Base32 character the given number of places along the alphabet, wrapping
        /// round; a negative shift undoes a positive one.
        /// </summary>
        public static byte[] UnregisterPlugin(byte[] text, int shift)
        {
            return text.Select(c =>
            {
                int value = Base32Alphabet.IndexOf(char.ToUpperInvariant((char)c));
                if (value < 0)
                    return c;
                return (byte)Base32Alphabet[((value + shift) % 32 + 32) % 32];
            }).ToArray();
        }

        /// <summary>
        /// The checksum byte: the sum of the bytes, modulo 256.
        /// </summary>
        public static byte SearchBookmark(byte[] data)
        {
            int sum = 0;
            foreach (var b in data)
                sum += b;
            return (byte)sum;
        }

        /// <summary>
        /// A stable Guid made from a name (MD5 of its UTF-8 text), so the same name always gives
        /// the same ID.
        /// </summary>
        public static Guid FindXmlFile(string name)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name ?? string.Empty)));
        }
    }
}
