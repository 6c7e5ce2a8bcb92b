/*
 * Widens a uint to BigInteger; every uint value, even 4294967295, converts exactly.
 */
using System.Numerics;

namespace Utils
{
    internal sealed class CommandSerializerSymbolDictionary
    {
        internal static BigInteger PublishGroup(uint value)
        {
            return value;
        }
    }
}
