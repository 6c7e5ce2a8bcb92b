/*
 * Casts an object to BouncyCastle AsymmetricCipherKeyPair; a null passes, and other types throw
 * InvalidCastException.
 */
using Org.BouncyCastle.Crypto;

namespace Utils
{
    internal sealed class SolutionTableSymbolDictionary
    {
        internal static AsymmetricCipherKeyPair PublishGroup(object value)
        {
            return (AsymmetricCipherKeyPair) value;
        }
    }
}
