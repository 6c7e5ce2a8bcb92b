/*
 * Reads a four-byte header from a stream, then DES-decrypts and/or Deflate-inflates the rest as
 * its flag byte selects. NavigateControl locks around FindXmlFile because both stages write into
 * static MemoryStreams shared by every call.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;

namespace CoreLib
{
	/// <summary>
	/// The DES key is read from the stream, but if all its bytes are zero, the executing assembly's
	/// public key token is used instead.
	/// </summary>
	internal class DatabaseStack
	{
		private static readonly object syncRoot = new object();

		private static readonly int decryptCapacity = int.MaxValue;

		private static readonly int inflateCapacity = int.MinValue;

		private static readonly MemoryStream decryptBuffer = new MemoryStream(0);

		private static readonly MemoryStream inflateBuffer = new MemoryStream(0);

		private static readonly byte reserved;

		private static string GetAssemblyName(System.Reflection.Assembly assembly)
		{
			string fullName = assembly.FullName;
			int index = fullName.IndexOf(',');
			if (index >= 0)
			{
				fullName = fullName.Substring(0, index);
			}
			return fullName;
		}

		/// <summary>
		/// Takes the 16 hex digits after "PublicKeyToken=" in either casing and returns them as
		/// eight bytes. On a little-endian machine, reversing puts the bytes in the order the
		/// digits are written. Any exception returns null.
		/// </summary>
		private static byte[] GetPublicKeyToken(System.Reflection.Assembly assembly)
		{
			try
			{
				string fullName = assembly.FullName;
				int index = fullName.IndexOf("PublicKeyToken=");
				if (index < 0)
				{
					index = fullName.IndexOf("publickeytoken=");
				}
				if (index < 0)
				{
					return VectorScope.colorInstance;
				}
				// Skips the 15 characters of the marker to reach the first digit.
				index += 15;
				// A token written as "null" has no digits to parse.
				if (fullName[index] == 'n' || fullName[index] == 'N')
				{
					return VectorScope.colorInstance;
				}
				string hex = fullName.Substring(index, 16);
				long token = long.Parse(hex, NumberStyles.HexNumber);
				byte[] bytes = BitConverter.GetBytes(token);
				Array.Reverse(bytes);
				return bytes;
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
				return FindXmlFile('a', stream);
			}
		}

		/// <summary>
		/// Retries without the lock if the locked call raises HostProtectionException.
		/// </summary>
		internal static byte[] AllocateFile(long tag, Stream stream)
		{
			try
			{
				return NavigateControl(stream);
			}
			catch (HostProtectionException)
			{
				return FindXmlFile('a', stream);
			}
		}

		/// <summary>
		/// The first three bytes are ignored and the fourth is bit-inverted. Bit value 2 then
		/// selects DES and bit value 8 selects Deflate.
		/// </summary>
		internal static byte[] FindXmlFile(long tag, Stream stream)
		{
			Stream source = stream;
			MemoryStream result = WindowInvoker.colorInstance;
			for (int i = 1; i < 4; i++)
			{
				stream.ReadByte();
			}
			ushort flags = (ushort)stream.ReadByte();
			flags = (ushort)(~flags);
			if ((flags & 2) != 0)
			{
				// An 8-byte IV and an 8-byte key follow the header, so ciphertext starts at byte
				// 20.
				DESCryptoServiceProvider des = new DESCryptoServiceProvider();
				byte[] iv = new byte[8];
				stream.Read(iv, 0, 8);
				des.IV = iv;
				byte[] key = new byte[8];
				stream.Read(key, 0, 8);
				bool allZero = true;
				foreach (byte b in key)
				{
					if (b != 0)
					{
						allZero = false;
						break;
					}
				}
				if (allZero)
				{
					key = GetPublicKeyToken(System.Reflection.Assembly.GetExecutingAssembly());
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
				decryptBuffer.Position = 0L;
				ICryptoTransform decryptor = des.CreateDecryptor();
				int blockSize = decryptor.InputBlockSize;
				byte[] output = new byte[decryptor.OutputBlockSize];
				byte[] input = new byte[decryptor.InputBlockSize];
				long position;
				// Full blocks are transformed only while more bytes follow them, leaving the tail
				// for TransformFinalBlock. Example: with length 44, data at 20 and 8-byte blocks,
				// blocks at 20 and 28 are transformed, and the 8 bytes at 36 go to the final call.
				for (position = stream.Position; position + blockSize < stream.Length; position += blockSize)
				{
					stream.Read(input, 0, blockSize);
					int count = decryptor.TransformBlock(input, 0, blockSize, output, 0);
					decryptBuffer.Write(output, 0, count);
				}
				int remaining = (int)(stream.Length - position);
				stream.Read(input, 0, remaining);
				byte[] finalBlock = decryptor.TransformFinalBlock(input, 0, remaining);
				decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
				// Inflation reads the rewound plaintext here, and otherwise reads the original
				// stream just past the header.
				source = decryptBuffer;
				source.Position = 0L;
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
				inflateBuffer.Position = 0L;
				DeflateStream deflateStream = new DeflateStream(source, CompressionMode.Decompress);
				int bufferSize = 1000;
				byte[] buffer = new byte[bufferSize];
				int read;
				// Stops at the first read returning fewer than 1000 bytes.
				do
				{
					read = deflateStream.Read(buffer, 0, bufferSize);
					if (read > 0)
					{
						inflateBuffer.Write(buffer, 0, read);
					}
				}
				while (read >= bufferSize);
				result = inflateBuffer;
			}
			if (result != null)
			{
				return result.ToArray();
			}
			// Reached only when neither stage ran and the result is still null.
			byte[] rest = new byte[(int)(stream.Length - stream.Position)];
			stream.Read(rest, 0, rest.Length);
			return rest;
		}
	}
}
