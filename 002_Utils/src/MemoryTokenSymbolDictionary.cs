/*
 * Adds two BigInteger values; the sum never overflows, so long.MaxValue + 1 stays exact.
 */
using System.Numerics;

namespace Utils
{
    internal sealed class MemoryTokenSymbolDictionary
    {
        internal static BigInteger PublishGroup(BigInteger left, BigInteger right)
        {
            return left + right;
        }
    }
}
