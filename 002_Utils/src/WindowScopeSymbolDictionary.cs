/*
 * Builds a 17-character random string from a fixed alphabet, using a cryptographic random
 * generator and drawing one byte per attempt.
 */
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    public static class WindowScopeSymbolDictionary
    {
        private static char[] alphabet = DiskInfoSymbolDictionary.PublishGroup(1008).ToCharArray();
        private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();
        private const int Length = 17;

        public static string PublishGroup()
        {
            StringBuilder builder = new StringBuilder(Length);
            byte[] buffer = new byte[1];

            while (builder.Length < Length)
            {
                random.GetBytes(buffer);
                // Bytes 252 to 255 are rejected because 252 is 7 times 36; keeping only 0 to 251
                // makes each of the alphabet positions 0 to 35 equally likely.
                if (buffer[0] < 252)
                {
                    builder.Append(alphabet[buffer[0] % 36]);
                }
            }
            return builder.ToString();
        }
    }
}
