/*
 * Turns a stream with a short header into a byte array. It skips three bytes and reads a fourth as
 * flags, complemented. Bit 0x0002 selects DES decryption using an IV and key read next from the
 * stream, and bit 0x0008 selects Deflate decompression of the output of the previous stage. The
 * result is the buffer of the last stage that ran, or the rest of the stream. The decrypted and
 * inflated buffers are shared static streams rewound on each call, which is why NavigateControl
 * serializes calls on syncRoot.
 */
using System;
using System.IO;
using System.Reflection;
namespace WebInterface
{
    internal class SelectionSetSymbolDictionary
    {
        private static readonly object syncRoot;
        private static readonly int decryptedCapacity = int.MaxValue;
        private static readonly int inflatedCapacity = int.MinValue;

        private static readonly MemoryStream decryptedStream = new MemoryStream(0);
        private static readonly MemoryStream inflatedStream = new MemoryStream(0);

        private static readonly byte marker;
        static SelectionSetSymbolDictionary()
        {
            syncRoot = new object();
        }

        public SelectionSetSymbolDictionary()
        {
        }

        private static string GetShortName(System.Reflection.Assembly assembly)
        {
            string name = assembly.FullName;
            int comma = name.IndexOf(',');
            if (comma >= 0)
            {
                name = name.Substring(0, comma);
            }

            return name;
        }

        /// <summary>
        /// Reads the 16 hex digits after "PublicKeyToken=" and returns them as 8 bytes in written
        /// order. For example, "0102030405060708" gives 01 through 08, because the little-endian
        /// bytes from BitConverter are reversed. A null token returns
        /// GroupEventArgsSymbolDictionary.colorInstance, and any parse failure returns null.
        /// </summary>
        private static byte[] GetPublicKeyToken(System.Reflection.Assembly assembly)
        {
            try
            {
                string name = assembly.FullName;
                int idToken = name.IndexOf("PublicKeyToken=");
                if (idToken < 0)
                {
                    idToken = name.IndexOf("publickeytoken=");
                }

                if (idToken < 0)
                {
                    return GroupEventArgsSymbolDictionary.colorInstance;
                }

                // Skips the 15 characters of "PublicKeyToken=" so the index points at the token
                // value.
                idToken += 15;

                if (name[idToken] == 'n' || name[idToken] == 'N')
                {
                    return GroupEventArgsSymbolDictionary.colorInstance;
                }

                string token = name.Substring(idToken, 16);
                long tokenLong = long.Parse(token, System.Globalization.NumberStyles.HexNumber);
                byte[] tokenBytes = BitConverter.GetBytes(tokenLong);
                Array.Reverse(tokenBytes);

                return tokenBytes;
            }
            catch
            {
            }

            return null;
        }

        internal static byte[] NavigateControl(Stream stream)
        {
            lock (syncRoot)
            {
                return FindXmlFile(97L, stream);
            }
        }

        /// <summary>
        /// Tries the locked path first. If that raises HostProtectionException, it makes the same
        /// call without taking the lock.
        /// </summary>
        internal static byte[] AllocateFile(long key, Stream stream)
        {
            try
            {
                return NavigateControl(stream);
            }
            catch (System.Security.HostProtectionException)
            {
                return FindXmlFile(97L, stream);
            }
        }

        internal static byte[] FindXmlFile(long key, Stream stream)
        {
            Stream resource = stream;
            MemoryStream s_temp = PaneResolverSymbolDictionary.colorInstance;
            int count;
            // Skips three header bytes, since count runs from 1 to 3.
            for (count = 1; count < 4; count++)
            {
                stream.ReadByte();
            }

            ushort flags = (ushort)stream.ReadByte();
            // The flag byte is stored complemented. A header byte of 0xF5 becomes 0xFF0A, which
            // sets both 0x0002 and 0x0008, so both stages run. At end of stream, ReadByte's -1
            // becomes 0xFFFF and then 0, so neither stage runs.
            flags = (ushort)~flags;

            if ((flags & 0x0002) != 0)
            {
                System.Security.Cryptography.DESCryptoServiceProvider cryptoProvider =
                    new System.Security.Cryptography.DESCryptoServiceProvider();

                byte[] iv = NetworkHelperSymbolDictionary.PublishGroup(8);
                // The stream's next 8 bytes are the IV, and the 8 after that are the key.
                int sz = stream.Read(iv, 0, 8);
                cryptoProvider.IV = iv;

                byte[] keyBytes = NetworkHelperSymbolDictionary.PublishGroup(8);
                sz = stream.Read(keyBytes, 0, 8);

                bool allZeroKey = true;
                foreach (byte keyByte in keyBytes)
                {
                    if (keyByte != 0)
                    {
                        allZeroKey = false;
                        break;
                    }
                }

                if (allZeroKey)
                {
                    keyBytes = GetPublicKeyToken(System.Reflection.Assembly.GetExecutingAssembly());
                }

                cryptoProvider.Key = keyBytes;

                if (decryptedStream == null)
                {
                    if (decryptedCapacity == int.MaxValue)
                    {
                        decryptedStream.Capacity = (int)stream.Length;
                    }
                    else
                    {
                        decryptedStream.Capacity = decryptedCapacity;
                    }
                }

                decryptedStream.Position = 0L;

                System.Security.Cryptography.ICryptoTransform decryptor = cryptoProvider.CreateDecryptor();
                int inputBlockSize = decryptor.InputBlockSize;

                int outputBlockSize = decryptor.OutputBlockSize;

                byte[] outbytes = NetworkHelperSymbolDictionary.PublishGroup(decryptor.OutputBlockSize);
                byte[] inbytes = NetworkHelperSymbolDictionary.PublishGroup(decryptor.InputBlockSize);

                int pos = (int)stream.Position;
                // Whole blocks are decrypted while more than one block remains, leaving the last
                // block for TransformFinalBlock. For example, with a length of 44, a position of
                // 20 and 8-byte blocks, the loop handles positions 20 and 28, and the final 8
                // bytes go to TransformFinalBlock.
                while (pos + inputBlockSize < stream.Length)
                {
                    sz = stream.Read(inbytes, 0, inputBlockSize);
                    int cnt = decryptor.TransformBlock(inbytes, 0, inputBlockSize, outbytes, 0);
                    decryptedStream.Write(outbytes, 0, cnt);
                    pos += inputBlockSize;
                }
                stream.Read(inbytes, 0, (int)(stream.Length - pos));
                byte[] temp = decryptor.TransformFinalBlock(inbytes, 0, (int)(stream.Length - pos));
                decryptedStream.Write(temp, 0, (int)AddinOptionsSymbolDictionary.PublishGroup(temp));
                // The decrypted buffer is rewound and becomes the input of the Deflate stage, so
                // decompression reads plaintext.
                resource = decryptedStream;

                resource.Position = 0L;
                s_temp = decryptedStream;
            }

            if ((flags & 0x0008) != 0)
            {
                if (inflatedStream == null)
                {
                    if (inflatedCapacity == int.MinValue)
                    {
                        inflatedStream.Capacity = (int)resource.Length * 2;
                    }
                    else
                    {
                        inflatedStream.Capacity = inflatedCapacity;
                    }
                }

                inflatedStream.Position = 0L;
                System.IO.Compression.DeflateStream decompressionStream =
                    new System.IO.Compression.DeflateStream(resource, System.IO.Compression.CompressionMode.Decompress);

                // Reads in 1000-byte chunks and stops at the first read that returns fewer than
                // 1000 bytes.
                int size = 1000;
                byte[] writeData = NetworkHelperSymbolDictionary.PublishGroup(size);
                int n;
                do
                {
                    n = decompressionStream.Read(writeData, 0, size);
                    if (n > 0)
                    {
                        inflatedStream.Write(writeData, 0, n);
                    }
                }
                while (n >= size);

                // The inflated buffer takes precedence over the decrypted one as the result.
                s_temp = inflatedStream;
            }

            if (s_temp != null)
            {
                return s_temp.ToArray();
            }

            // When no stage produced a buffer, the bytes from the current position to the end of
            // the input are returned.
            byte[] b = NetworkHelperSymbolDictionary.PublishGroup((int)checked(stream.Length - stream.Position));
            stream.Read(b, 0, (int)AddinOptionsSymbolDictionary.PublishGroup(b));

            return b;
        }
    }
}
