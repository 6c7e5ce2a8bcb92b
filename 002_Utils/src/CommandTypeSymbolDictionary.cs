using System;
using System.IO;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Utils
{
    /// <summary>
    /// RSA signatures (SHA-256, PKCS#1) with PEM keys.
    /// </summary>
    public static class CommandTypeSymbolDictionary
    {
        const string Algorithm = "SHA-256withRSA";

        /// <summary>
        /// True when the signature of the data is valid for the PEM public key; false for a bad
        /// signature or a key that cannot be read.
        /// </summary>
        public static bool NavigateControl(byte[] data, byte[] signature, string publicKeyPem)
        {
            try
            {
                var key = OptionsQueueSymbolDictionary.PublishGroup(new PemReader(new StringReader(publicKeyPem)).ReadObject());
                var signer = SignerUtilities.GetSigner(Algorithm);
                signer.Init(false, key);
                signer.BlockUpdate(data, 0, data.Length);
                return signer.VerifySignature(signature);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Signs the data with the PEM private key and gives the signature in Base64.
        /// </summary>
        public static string QuoteDrive(byte[] data, string privateKeyPem)
        {
            var keys = SolutionTableSymbolDictionary.PublishGroup(new PemReader(new StringReader(privateKeyPem)).ReadObject());
            var signer = SignerUtilities.GetSigner(Algorithm);
            signer.Init(true, keys.Private);
            signer.BlockUpdate(data, 0, data.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }
    }
}
