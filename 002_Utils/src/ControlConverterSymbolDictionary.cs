using System;
using System.Reflection;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security;

namespace Utils
{
    class ControlConverterSymbolDictionary
    {
        private static readonly object syncRoot;
        private static readonly int cryptoCapacity;
        private static readonly int inflateCapacity;
        private static readonly MemoryStream? cryptoBuffer;
        private static readonly MemoryStream? inflateBuffer;
        private static readonly byte tag;

        static ControlConverterSymbolDictionary()
        {
            cryptoBuffer = PaneManagerSymbolDictionary.colorInstance;
            inflateBuffer = PaneManagerSymbolDictionary.colorInstance;
            syncRoot = new object();
        
            cryptoCapacity = int.MaxValue;
            inflateCapacity = int.MinValue;

            cryptoBuffer = new MemoryStream(0);
            inflateBuffer = new MemoryStream(0);
        }

        private static string GetSimpleName(Assembly assembly)
        {
            string? name = assembly.FullName;
            int comma = name.IndexOf(',');
            if (comma >= 0) name = name.Substring(0, comma);
            return name;
        }

        private static byte[]? GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string? name = assembly.FullName;
                int index = name.IndexOf("PublicKeyToken=");
                if (index < 0) index = name.IndexOf("publickeytoken=");
                if (index < 0) return GroupLoaderSymbolDictionary.colorInstance;
                index += 15;
                if (name[index] == 'n' || name[index] == 'N') return GroupLoaderSymbolDictionary.colorInstance;
                string? token = name.Substring(index, 16);
                long value = long.Parse(token, System.Globalization.NumberStyles.HexNumber);
                byte[]? bytes = BitConverter.GetBytes(value);
                Array.Reverse(bytes);
                return bytes;
            }
            catch { }
            return null;
        }

        internal static byte[] NavigateControl(Stream input)
        {
            lock (syncRoot)
            {
                return FindXmlFile(97L, input);
            }
        }

        internal static byte[] AllocateFile(long flags, Stream input)
        {
            try
            {
                return NavigateControl(input);
            }
            catch (HostProtectionException)
            {
                return FindXmlFile(97L, input);
            }
        }

        internal static byte[] FindXmlFile(long flags, Stream input)
        {
            Stream source = input;
            MemoryStream? result = PaneManagerSymbolDictionary.colorInstance!;
            int n;
            for (n = 1; n < 4; ++n)
                input.ReadByte();
            ushort options = (ushort)input.ReadByte();
            options = (ushort)~options;
            if ((options & 0x0002) != 0)
            {
                var des = new DESCryptoServiceProvider();
                byte[]? iv = SolutionConverterSymbolDictionary.PublishGroup(8);
                input.Read(iv, 0, 8);
                des.IV = iv;
                byte[]? key = SolutionConverterSymbolDictionary.PublishGroup(8);
                input.Read(key, 0, 8);
                bool emptyKey = true;
                foreach (byte b in key)
                {
                    if (b != 0)
                    {
                        emptyKey = false;
                        break;
                    }
                }
                if (emptyKey) key = GetPublicKeyToken(Assembly.GetExecutingAssembly())!;
                des.Key = key;
                if (cryptoBuffer == null)
                {
                    if (cryptoCapacity == int.MaxValue)
                        cryptoBuffer.Capacity = (int)input.Length;
                    else
                        cryptoBuffer.Capacity = cryptoCapacity;
                }
                cryptoBuffer.Position = 0L;
                ICryptoTransform decryptor = des.CreateDecryptor();
                int inputBlockSize = decryptor.InputBlockSize;
                byte[]? outputBlock = SolutionConverterSymbolDictionary.PublishGroup(decryptor.OutputBlockSize);
                byte[]? inputBlock = SolutionConverterSymbolDictionary.PublishGroup(decryptor.InputBlockSize);
                int position = (int)input.Position;
                while (position + inputBlockSize < input.Length)
                {
                    input.Read(inputBlock, 0, inputBlockSize);
                    int written = decryptor.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
                    cryptoBuffer.Write(outputBlock, 0, written);
                    position += inputBlockSize;
                }
                input.Read(inputBlock, 0, (int)(input.Length - position));
                byte[]? finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(input.Length - position));
                cryptoBuffer.Write(finalBlock, 0, finalBlock.Length);
                source = cryptoBuffer;
                source.Position = 0L;
                result = cryptoBuffer!;
            }
            if ((options & 0x0008) != 0)
            {
                if (inflateBuffer == null)
                {
                    if (inflateCapacity == int.MinValue)
                        inflateBuffer.Capacity = (int)source.Length * 2;
                    else
                        inflateBuffer.Capacity = inflateCapacity;
                }
                inflateBuffer.Position = 0L;
                DeflateStream inflater = new DeflateStream(source, CompressionMode.Decompress);
                int chunkSize = 1000;
                byte[]? chunk = SolutionConverterSymbolDictionary.PublishGroup(chunkSize);
                int read;
                do
                {
                    read = inflater.Read(chunk, 0, chunkSize);
                    if (read > 0) inflateBuffer.Write(chunk, 0, read);
                } while (read >= chunkSize);
                result = inflateBuffer!;
            }
            if (result != null) return result.ToArray();
            byte[] remaining = SolutionConverterSymbolDictionary.PublishGroup((int)checked(input.Length - input.Position));
            input.Read(remaining, 0, remaining.Length);
            return remaining;
        }
    }
}
