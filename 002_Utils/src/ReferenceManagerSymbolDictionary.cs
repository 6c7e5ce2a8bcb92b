using System.Security.Cryptography;

namespace Utils
{
    internal sealed class ReferenceManagerSymbolDictionary
    {
        /// <summary>
        /// The hash algorithm used for derived names: SHA-256.
        /// </summary>
        internal static HashAlgorithm PublishGroup()
        {
            return SHA256.Create();
        }
    }
}
