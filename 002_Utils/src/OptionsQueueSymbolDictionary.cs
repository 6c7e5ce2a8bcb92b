/*
 * Casts an object to BouncyCastle RsaKeyParameters; a null passes, and other types throw
 * InvalidCastException.
 */
using Org.BouncyCastle.Crypto.Parameters;

namespace Utils
{
    internal sealed class OptionsQueueSymbolDictionary
    {
        internal static RsaKeyParameters PublishGroup(object value)
        {
            return (RsaKeyParameters) value;
        }
    }
}
