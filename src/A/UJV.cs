/*
 * UJV decodes a resource stream into bytes. It skips three header bytes, reads one flags byte and
 * inverts it. Bit 0x2 means DES-decrypt the rest, and bit 0x8 means inflate it with Deflate.
 * I(Stream) runs the decode under a static lock, since both work buffers are static and shared.
 * I(long, Stream) falls back to an unlocked decode when a HostProtectionException is thrown.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
namespace A
{
	internal class UJV
	{
		private static readonly object syncRoot = new object();
		private static readonly int decryptCapacity = int.MaxValue;
		private static readonly int inflateCapacity = int.MinValue;
		/// <summary>
		/// Both buffers are reused by every call, so decodes must not overlap; I(Stream) serializes
		/// them.
		/// </summary>
		private static readonly MemoryStream decryptBuffer = new MemoryStream(0);
		private static readonly MemoryStream inflateBuffer = new MemoryStream(0);
		private static readonly byte reserved;

		/// <summary>
		/// Returns the text before the first comma of the full name, so "Lib, Culture=neutral"
		/// gives "Lib". A name with no comma is returned whole.
		/// </summary>
		private static string GetSimpleName(Assembly assembly)
		{
			string name = assembly.FullName;
			int index = name.IndexOf(',');

			if (index >= 0)
				name = name.Substring(0, index);

			return name;
		}
		/// <summary>
		/// Parses the 16 hex digits after "PublicKeyToken=" into 8 bytes. It returns MAV.I when the
		/// token is absent or null, and null when parsing throws.
		/// </summary>
		private static byte[] GetPublicKeyToken(Assembly assembly)
		{
			try
			{
				string fullName = assembly.FullName;
				int index = fullName.IndexOf("PublicKeyToken=");

				if (index < 0)
					index = fullName.IndexOf("publickeytoken=");
						
				if (index < 0)
					return MAV.I;

				// 15 is the length of "PublicKeyToken=", so index now points at the first hex
				// digit.
				index += 15;	// PublicKeyToken=, 15 chars including '='.

				// A leading 'n' or 'N' means the token is written as null, so there is nothing to
				// parse.
				if (fullName[index] == 'n' || fullName[index] == 'N')
					return MAV.I;

				string
					
					token = fullName.Substring(index, 16);	// 16 chars in hexadecimal format.
				
				long
					
					value = Int64.Parse(token, System.Globalization.NumberStyles.HexNumber);

				byte[]
				
					bytes = BitConverter.GetBytes(value);

				// BitConverter gives machine byte order. On a little-endian machine, reversing
				// puts the bytes in written order, so "0123456789abcdef" gives 01 23 … ef.
				Array.Reverse(bytes);
				return bytes;
			}
			catch
			{
			}
									
			return null;
		}
		internal static byte[] I(Stream input)
		{
			object lockObject;
			// Enter and Exit in try/finally behave like a lock statement, so the lock is released
			// even when Z throws.
			Monitor.Enter(lockObject = syncRoot);

			byte[] result;
			try
			{
				result = Z(97L, input);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}

			return result;
		}
		internal static byte[] I(long seed, Stream input)
		{
			try
			{
				return UJV.I(input);
			}
			catch (System.Security.HostProtectionException)
			{
				return UJV.Z(97L, input);
			}
		}
		internal static byte[] Z(long seed, Stream input)
		{
			Stream source = input;
			MemoryStream output = null;

			// Runs for index 1, 2 and 3, discarding three header bytes.
			for (int index = 1; index < 4; index++)
			{
				input.ReadByte();
			}
			
			ushort

				flags = (ushort) input.ReadByte();

			// The flags are stored inverted. A stored 0xF5 becomes 0x0A, which sets both 0x2 and
			// 0x8, so the data is decrypted and then inflated. At end of stream ReadByte gives -1,
			// which inverts to 0, so no flag is set.
			flags = (ushort) ~ flags;
			
			if ((flags & 0x2) != 0)
			{
				DESCryptoServiceProvider
					
					des = new DESCryptoServiceProvider();

				byte[]
					
					iv = new byte[8];

				// Eight IV bytes follow the flags, then eight key bytes. When the key bytes are
				// all zero, GetPublicKeyToken supplies the key instead.
				input.Read(iv, 0, 8);
				des.IV = iv;

				byte[]

					key = new byte[8];
				input.Read(key, 0, 8);

				bool

					emptyKey = true;

				foreach (byte value in key)
				{
					if (value != 0)
					{
						emptyKey = false;
						break;
					}
				}

				if (emptyKey)
					key = UJV.GetPublicKeyToken(Assembly.GetExecutingAssembly());

				des.Key = key;
				
				if (decryptBuffer == null)
				{
					if (decryptCapacity != int.MaxValue)
						decryptBuffer.Capacity = decryptCapacity;
					else
						decryptBuffer.Capacity = (int) input.Length;
				}

				decryptBuffer.Position = 0;

				ICryptoTransform
					
					decryptor = des.CreateDecryptor();

				int
					
					blockSize = decryptor.InputBlockSize;
					
				byte[]

					outputBlock = new byte[decryptor.OutputBlockSize],
					inputBlock = new byte[decryptor.InputBlockSize];
				
				int

					position = (int) input.Position,
					written;

				// Whole blocks are decrypted while more than one block remains, and the rest goes
				// to TransformFinalBlock. Example: with 8-byte blocks and 16 bytes left, one block
				// goes through the loop and the last 8 bytes go to the final call.
				while (position + blockSize < input.Length)
				{
					input.Read(inputBlock, 0, blockSize);
					written = decryptor.TransformBlock(inputBlock, 0, blockSize, outputBlock, 0);
					decryptBuffer.Write(outputBlock, 0, written);
					position += blockSize;
				}

				byte[]

					finalBlock;
					
				input.Read(inputBlock, 0, (int) (input.Length - position));
				finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int) (input.Length - position));
				decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
				
				// Inflation then reads the decrypted bytes from the start. Setting output also
				// lets a decrypt-only stream return its plaintext.
				source = decryptBuffer;
				source.Position = 0;
				output = decryptBuffer;
			}
			if ((flags & 0x8) != 0)
			{
				if (inflateBuffer == null)
				{
					if (inflateCapacity != int.MinValue)
						inflateBuffer.Capacity = inflateCapacity;
					else
						inflateBuffer.Capacity = (int) source.Length * 2;
				}

				inflateBuffer.Position = 0;

				DeflateStream
					
					inflater = new DeflateStream(source, CompressionMode.Decompress);
				
				int

					bufferSize = 1000, read;

				byte[]
					
					buffer = new byte[bufferSize];

				// Reading stops after the first read that returns fewer than 1000 bytes.
				do 
				{
					read = inflater.Read(buffer, 0, bufferSize);
					
					if (read > 0)
						inflateBuffer.Write(buffer, 0, read);

				} while (read >= bufferSize);

				output = inflateBuffer;
			}

			// With neither flag set, the rest of the input is returned unchanged.
			if (output != null)
				return output.ToArray();

			byte[] raw = new byte[(int) (input.Length - input.Position)];
			input.Read(raw, 0, raw.Length);

			return raw;
		}
	}
}
