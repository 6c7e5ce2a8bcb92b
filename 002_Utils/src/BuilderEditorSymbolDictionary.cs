using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    public static class BuilderEditorSymbolDictionary
    {
        private static int iterations = 2;
        private static int keySize = 256; // aes 256

        private static string hashName = "p1dSwMcY8KzDrU3SavCFYNeJWr4=";
        private static string salt = "SALT_PLACEHOLDER";

        private static string initVector = "IV_PLACEHOLDER16";

        public static string PublishGroup(string input)
        {
            HashAlgorithm hash = ReferenceManagerSymbolDictionary.PublishGroup();
            byte[] firstHash = hash.ComputeHash(Encoding.UTF8.GetBytes(input));
            string encoded = Convert.ToBase64String(hash.ComputeHash(firstHash));
            return new string(encoded.Where(ch => char.IsLetterOrDigit(ch)).ToArray()).ToLowerInvariant().Substring(0, 10);
        }

        public static byte[] QuoteDrive(string path, string password)
        {
            var data = File.ReadAllBytes(path);
            return FindXmlFile(data, password);
        }

        public static void NavigateControl(string sourcePath, string destinationPath, string password)
        {
            var data = File.ReadAllBytes(sourcePath);
            byte[] encrypted = AllocateFile(data, password);
            File.WriteAllBytes(destinationPath, encrypted);
        }
        public static byte[] AllocateFile(byte[] data, string password)
        {
            return AllocateFile<TemplateTableSymbolDictionary>(data, password);
        }
        public static byte[] AllocateFile<T>(byte[] data, string password)
            where T : SymmetricAlgorithm, new()
        {
            byte[] iv = Encoding.ASCII.GetBytes(BuilderEditorSymbolDictionary.initVector!);  // DevSkim: ignore DS126858 
            byte[] saltBytes = Encoding.ASCII.GetBytes(BuilderEditorSymbolDictionary.salt!);  // DevSkim: ignore DS126858 

            using (T algorithm = new T())
            {
                #pragma warning disable SCS0006 // Weak hashing function
                byte[] key = new MethodStackSymbolDictionary(password, saltBytes, BuilderEditorSymbolDictionary.hashName!, iterations).GetBytes(keySize/8);
                #pragma warning restore SCS0006 // Weak hashing function

                algorithm.Mode = CipherMode.CBC;

                using var encryptor = algorithm.CreateEncryptor(key, iv);
                using MemoryStream output = new MemoryStream();
                using CryptoStream cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write);
                cryptoStream.Write(data, 0, (int)PcitureQueueSymbolDictionary.PublishGroup(data));
                cryptoStream.FlushFinalBlock();
                return output.ToArray();
            }
        }
        public static byte[] FindXmlFile(byte[] data, string password)
        {
            return FindXmlFile<TemplateTableSymbolDictionary>(data, password);
        }
        public static byte[] FindXmlFile<T>(byte[] data, string password)
            where T : SymmetricAlgorithm, new()
        {
            byte[] iv = Encoding.ASCII.GetBytes(BuilderEditorSymbolDictionary.initVector!);  // DevSkim: ignore DS126858 
            byte[] saltBytes = Encoding.ASCII.GetBytes(BuilderEditorSymbolDictionary.salt!);  // DevSkim: ignore DS126858 

            using (T algorithm = new T())
            {
                #pragma warning disable SCS0006 // Weak hashing function
                byte[] key = new MethodStackSymbolDictionary(password, saltBytes, BuilderEditorSymbolDictionary.hashName!, iterations).GetBytes(keySize/8);
                #pragma warning restore SCS0006 // Weak hashing function

                algorithm.Mode = CipherMode.CBC;

                try
                {
                    using var decryptor = algorithm.CreateDecryptor(key, iv);
                    using MemoryStream input = new MemoryStream(data);
                    using CryptoStream cryptoStream = new CryptoStream(input, decryptor, CryptoStreamMode.Read);

                    byte[] buffer = SolutionConverterSymbolDictionary.PublishGroup((int)PcitureQueueSymbolDictionary.PublishGroup(data));
                    cryptoStream.Read(buffer, 0, (int)PcitureQueueSymbolDictionary.PublishGroup(buffer));
                    return buffer;
                }
                catch
                {
                    return GroupLoaderSymbolDictionary.colorInstance;
                }
            }
        }

        private class TemplateTableSymbolDictionary : SymmetricAlgorithm
        {
            private Aes aes = new AesManaged();

            public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
            {
                return aes.CreateDecryptor(rgbKey, rgbIV);
            }

            public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
            {
                return aes.CreateEncryptor(rgbKey, rgbIV);
            }

            public override void GenerateIV()
            {
                aes.GenerateIV();
            }

            public override void GenerateKey()
            {
                aes.GenerateKey();
            }
        }
    }
}
