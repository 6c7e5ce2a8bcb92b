namespace IxdaRex
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Security;
    using System.Security.Cryptography;

    /// <summary>
    /// The stream that contains data loaded from the plugin resource
    /// </summary>
    internal class ContextStream
    {
        /// <summary>
        /// Read only when decryptBuffer is null. The int.MaxValue default selects sizing from the
        /// stream length.
        /// </summary>
        private static readonly int decryptCapacity = int.MaxValue;

        /// <summary>
        /// Read only when inflateBuffer is null. The int.MinValue default selects twice the source
        /// length.
        /// </summary>
        private static readonly int inflateCapacity = int.MinValue;

        /// <summary>
        /// Shared by every decode and reset at the start of each one, so callers must not decode
        /// concurrently on it.
        /// </summary>
        private static readonly MemoryStream decryptBuffer = new MemoryStream(0);

        private static readonly MemoryStream inflateBuffer = new MemoryStream(0);

        /// <summary>
        /// Guards decryptBuffer and inflateBuffer across callers.
        /// </summary>
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Extracts a public key token from an assembly's name.
        /// </summary>
        /// <param name="assembly"> Assembly </param>
        /// <returns>
        /// Public key token, or the empty array, or null if not found
        /// </returns>
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            /* Looking for publickeytoken */
            try
            {
                // Any failure below, such as a name too short for 16 hex digits, is caught and
                // gives null.
                var fullName = assembly.FullName;
                var index = fullName.IndexOf("PublicKeyToken=");

                if (index < 0)
                {
                    index = fullName.IndexOf("publickeytoken=");
                }
                if (index < 0)
                {
                    return WindowAttribute.colorInstance;
                }

                // Skips the 15 characters of "PublicKeyToken=" to reach the token text.
                index += 15;
                // A token written as "null" marks an unsigned assembly and gets the same result as
                // a missing token.
                if ('n' == fullName[index] || 'N' == fullName[index])
                {
                    return WindowAttribute.colorInstance;
                }

                // 16 hex digits make 8 bytes.
                var tokenText = fullName.Substring(index, 16);
                var tokenValue = long.Parse(tokenText, System.Globalization.NumberStyles.HexNumber);

                var token = BitConverter.GetBytes(tokenValue);
                // BitConverter follows machine byte order. On little-endian machines the reverse
                // restores text order, so "0123456789abcdef" gives 01 23 45 67 89 ab cd ef.
                Array.Reverse(token);
                return token;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Decodes the resource stream under the shared lock and returns its bytes.
        /// </summary>
        /// <param name="stream"> Stream of bytes containing resource data. </param>
        /// <returns> Decoded result. </returns>
        internal static byte[] NavigateControl(Stream stream)
        {
            lock (syncRoot)
            {
                // The lock makes the shared static buffers single-user for the whole decode.
                return FindXmlFile(97, stream);
            }
        }

        /// <summary>
        /// Decodes the resource stream.  When the host does not allow the lock
        /// to be taken, the stream is decoded without it.
        /// </summary>
        /// <param name="size"> Size of the resource body. </param>
        /// <param name="stream"> Stream of bytes containing resource data. </param>
        /// <returns> Decoded result. </returns>
        internal static byte[] AllocateFile(long size, Stream stream)
        {
            try
            {
                return NavigateControl(stream);
            }
            catch (HostProtectionException)
            {
                // When the host forbids taking the lock, the same decode runs unlocked.
                return FindXmlFile(97, stream);
            }
        }

        /// <summary>
        /// Decrypts and decompresses the stream and returns a series of bytes.
        /// </summary>
        /// <param name="reserved"> Not used. </param>
        /// <param name="stream"> Stream of bytes containing resource data. </param>
        /// <returns> Decoded result. </returns>
        internal static byte[] FindXmlFile(long reserved, Stream stream)
        {
            var source = stream;
            MemoryStream result = ToolboxScopeSymbolDictionary.colorInstance;
            // Skips the three leading header bytes.
            for (int index = 1; index < 4; index++)
            {
                stream.ReadByte();
            }

            var flags = stream.ReadByte();
            // Flags are stored inverted. Stored 0xF5 becomes ...0A, setting bit 2 (encrypted) and
            // bit 8 (compressed). An end-of-stream -1 inverts to 0, which selects the raw copy.
            flags = ~flags;

            if ((flags & 2) != 0)
            {
                // The 8-byte IV and then the 8-byte key follow the flags byte.
                var des = new DESCryptoServiceProvider();
                var iv = ActivatorResolver.PublishGroup(8);
                stream.Read(iv, 0, 8);
                des.IV = iv;

                var key = ActivatorResolver.PublishGroup(8);
                stream.Read(key, 0, 8);
                var keyIsEmpty = true;
                foreach (var value in key)
                {
                    if (value != 0)
                    {
                        keyIsEmpty = false;
                        break;
                    }
                }

                // When the stored key bytes are all zero, the key comes from the executing
                // assembly's public key token instead.
                if (keyIsEmpty)
                {
                    key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }

                des.Key = key;

                if (decryptBuffer == null)
                {
                    if (decryptCapacity == int.MaxValue)
                    {
                        decryptBuffer.Capacity = (int)stream.Length;
                    }
                    else
                    {
                        decryptBuffer.Capacity = decryptCapacity;
                    }
                }

                // Clears output left by the previous call before reusing the shared buffer.
                decryptBuffer.SetLength(0);
                decryptBuffer.Position = 0;

                var decryptor = des.CreateDecryptor();
                var inputBufferSize = decryptor.InputBlockSize;
                var outputBuffer = ActivatorResolver.PublishGroup(decryptor.OutputBlockSize);
                var inputBuffer = ActivatorResolver.PublishGroup(decryptor.InputBlockSize);

                int position;
                // The loop keeps the last 1 to 8 bytes for TransformFinalBlock, which handles the
                // final block. Example: body starts at 20 with length 44. Blocks at 20 and 28 go
                // through the loop, and 36..43 goes to the final call.
                for (position = (int)stream.Position; position + inputBufferSize < stream.Length; position += inputBufferSize)
                {
                    stream.Read(inputBuffer, 0, inputBufferSize);
                    int numFinalBytes = decryptor.TransformBlock(inputBuffer, 0, inputBufferSize, outputBuffer, 0);
                    decryptBuffer.Write(outputBuffer, 0, numFinalBytes);
                }

                stream.Read(inputBuffer, 0, (int)(stream.Length - position));
                var finalOut = decryptor.TransformFinalBlock(inputBuffer, 0, (int)(stream.Length - position));
                decryptBuffer.Write(finalOut, 0, (int)QueueScope.PublishGroup(finalOut));

                // Decompression, if flagged, reads from the decrypted bytes rather than the raw
                // stream.
                source = decryptBuffer;
                source.Position = 0;
                result = decryptBuffer;
            }

            if ((flags & 8) != 0)
            {
                if (inflateBuffer == null)
                {
                    if (inflateCapacity == int.MinValue)
                    {
                        inflateBuffer.Capacity = (int)source.Length * 2;
                    }
                    else
                    {
                        inflateBuffer.Capacity = inflateCapacity;
                    }
                }

                inflateBuffer.SetLength(0);
                inflateBuffer.Position = 0;

                // Raw deflate data, read in 1000-byte chunks.
                var deflateStream = new DeflateStream(source, CompressionMode.Decompress);
                var bufferSize = 1000;
                var buffer = ActivatorResolver.PublishGroup(bufferSize);
                var numBytes = 0;

                do
                {
                    numBytes = deflateStream.Read(buffer, 0, bufferSize);
                    if (numBytes > 0)
                    {
                        inflateBuffer.Write(buffer, 0, numBytes);
                    }
                }
                while (numBytes >= bufferSize);

                result = inflateBuffer;
            }

            if (result != null)
            {
                // ToArray hands out a copy, so the shared buffer can be reset by the next call.
                return result.ToArray();
            }

            // Reached only when result is null after both steps. The rest of the stream is
            // returned unchanged.
            var uncompressed = ActivatorResolver.PublishGroup((int)checked(stream.Length - stream.Position));
            stream.Read(uncompressed, 0, (int)QueueScope.PublishGroup(uncompressed));
            return uncompressed;
        }
    }
}
