// Stand-in for the Wiry.Base32 library (not served by any registry): z-base-32 encoding.
using System.Text;

namespace Wiry.Base32
{
    public class Base32Encoding
    {
        readonly string alphabet;

        Base32Encoding(string alphabet)
        {
            this.alphabet = alphabet;
        }

        /// <summary>z-base-32 (human-oriented alphabet, no padding).</summary>
        public static readonly Base32Encoding ZBase32 = new Base32Encoding("ybndrfg8ejkmcpqxot1uwisza345h769");

        public string GetString(byte[] data)
        {
            var text = new StringBuilder((data.Length * 8 + 4) / 5);
            int buffer = 0, bits = 0;
            foreach (var b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    text.Append(alphabet[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0)
                text.Append(alphabet[(buffer << (5 - bits)) & 31]);
            return text.ToString();
        }
    }
}
