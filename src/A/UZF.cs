/*
 * Turns an encoded stream into a byte array. The stream opens with a four-byte header whose first
 * byte, bitwise-complemented, holds flags: bit value 2 requests DES decryption and bit value 8
 * requests deflate decompression, applied in that order. Both steps write into static MemoryStream
 * buffers shared by every call, so I(Stream) holds syncRoot for the whole decode. When result is
 * still null after both checks, the remaining bytes are read and returned unchanged.
 */
namespace A
{
    using System.Security;
    using System.Resources;

    using System;
    using System.IO;
    using System.Globalization;

    using System.Reflection;
    using System.Security.Cryptography;
    using System.Runtime.CompilerServices;

    using System.Diagnostics.CodeAnalysis;

    internal class UZF
    {
        /// <summary>
        /// Serializes use of the two shared buffers; I(Stream) takes it around each call to Z.
        /// </summary>
        private static readonly object syncRoot;
        private static readonly int decryptCapacity;
        private static readonly int inflateCapacity;
        private static readonly MemoryStream decryptBuffer;
        private static readonly MemoryStream inflateBuffer;
        private static readonly byte reserved;

        /// <summary>
        /// int.MaxValue and int.MinValue are marker values that the capacity branches in Z compare
        /// against; both buffers end up as new empty MemoryStreams.
        /// </summary>
        static UZF()
        {
            decryptBuffer = HKG.I;
            inflateBuffer = HKG.I;
            decryptCapacity = int.MaxValue;
            inflateCapacity = int.MinValue;
            decryptBuffer = new MemoryStream(0);
            inflateBuffer = new MemoryStream(0);
            syncRoot = new object();
        }
        /// <summary>
        /// Returns the text of FullName before the first comma, so "Lib, Culture=neutral" gives
        /// "Lib"; a name with no comma is returned whole.
        /// </summary>
        private static string GetSimpleName(Assembly assembly)
        {
            string name = assembly.FullName;
            int index = name.IndexOf(',');
            if (index >= 0)
            {
                name = name.Substring(0, index);
            }
            return name;
        }
        /// <summary>
        /// Parses the 16 hex digits after "PublicKeyToken=" (the 15 characters skipped are that
        /// marker) into 8 bytes. GetBytes follows host byte order, so on a little-endian host
        /// Array.Reverse restores the textual order: "0123456789abcdef" becomes 01 23 45 67 89 AB
        /// CD EF. A token starting with n or N returns MGG.I, and any parse or range failure
        /// returns null.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string name = assembly.FullName;
                // The mixed-case marker is tried first, then the all-lowercase spelling.
                int index = name.IndexOf("PublicKeyToken=");
                if (index < 0)
                {
                    index = name.IndexOf("publickeytoken=");
                }
                if (index < 0)
                {
                    return MGG.I;
                }
                index += 15;
                if (name[index] == 'n' || name[index] == 'N')
                {
                    return MGG.I;
                }
                string hex = name.Substring(index, 16);
                long value = long.Parse(hex, NumberStyles.HexNumber);
                byte[] token = BitConverter.GetBytes(value);
                Array.Reverse(token);
                return token;
            }
            catch
            {
            }
            return null;
        }
        internal static byte[] I(Stream stream)
        {
            byte[] result;
            object lockObject;
            // The lock covers the whole decode because Z reuses the static buffers; two unlocked
            // calls would interleave their writes into them.
            System.Threading.Monitor.Enter(lockObject = syncRoot);
            try
            {
                result = Z(97L, stream);
            }
            finally
            {
                System.Threading.Monitor.Exit(lockObject);
            }
            return result;
        }
        /// <summary>
        /// If going through the locked path throws HostProtectionException, the decode is retried
        /// by calling Z directly without the lock.
        /// </summary>
        internal static byte[] I(long seed, Stream stream)
        {
            try
            {
                return UZF.I(stream);
            }
            catch (HostProtectionException)
            {
            }
            return UZF.Z(97L, stream);
        }
        internal static byte[] Z(long seed, Stream stream)
        {
            Stream source = stream;
            MemoryStream result = HKG.I;
            // Only the first header byte carries flags. For example, a byte 0xF5 widened and
            // complemented gives 0xFF0A, so bits 2 and 8 are both set and the payload is decrypted
            // and then inflated.
            ushort flags = (ushort)stream.ReadByte();
            flags = (ushort)~flags;
            int index;
            // Skips the other three header bytes, so the payload starts at offset 4.
            for (index = 1; index < 4; index++)
            {
                stream.ReadByte();
            }
            DESCryptoServiceProvider des;
            byte[] iv, key;
            bool keyIsEmpty;
            byte keyByte;
            ICryptoTransform decryptor;
            int blockSize;
            byte[] outputBlock, inputBlock;
            int position, written;
            byte[] finalBlock;
            System.IO.Compression.DeflateStream inflater;
            int chunkSize, read;
            byte[] chunk, raw;
            if ((flags & 2) != 0)
            {
                des = new DESCryptoServiceProvider();
                // The encrypted payload begins with an 8-byte IV followed by an 8-byte key.
                iv = HAG.I(8);
                stream.Read(iv, 0, 8);
                des.IV = iv;
                key = HAG.I(8);
                stream.Read(key, 0, 8);
                keyIsEmpty = true;
                byte[] keyBytes = key;
                int keyIndex = 0;
                while (keyIndex < (int)FAG.I(keyBytes))
                {
                    keyByte = keyBytes[keyIndex];
                    if (keyByte != 0)
                    {
                        keyIsEmpty = false;
                        break;
                    }
                    keyIndex++;
                }
                // When every one of the eight key bytes read is zero, the executing assembly's
                // public key token is used as the key instead.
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
                    else {
                        decryptBuffer.Capacity = decryptCapacity;
                    }
                }
                decryptBuffer.Position = 0L;
                decryptor = des.CreateDecryptor();
                blockSize = decryptor.InputBlockSize;
                outputBlock = HAG.I(decryptor.OutputBlockSize);
                inputBlock = HAG.I(decryptor.InputBlockSize);
                position = (int)stream.Position;
                // Every full block except the last goes through TransformBlock, and the loop stops
                // while 1 to blockSize bytes remain, so the final block always reaches
                // TransformFinalBlock, which removes padding. With DES's 8-byte blocks, a 44-byte
                // stream read up to position 20 transforms bytes 20 to 28 and 28 to 36, then
                // passes the last 8 as the final block.
                while (position + blockSize < stream.Length)
                {
                    stream.Read(inputBlock, 0, blockSize);
                    written = decryptor.TransformBlock(inputBlock, 0, blockSize, outputBlock, 0);
                    decryptBuffer.Write(outputBlock, 0, written);
                    position += blockSize;
                }
                stream.Read(inputBlock, 0, (int)(stream.Length - position));
                finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(stream.Length - position));
                decryptBuffer.Write(finalBlock, 0, (int)FAG.I(finalBlock));
                // The decrypted buffer is rewound so the inflate step reads it from the start;
                // without decryption, inflation reads the original stream from its current
                // position.
                source = decryptBuffer;
                source.Position = 0L;
                result = decryptBuffer;
            }
            if ((flags & 8) != 0)
            {
                // Any exception while inflating is caught, which leaves result as it was before
                // this block.
                try
                {
                    if (inflateBuffer == null)
                    {
                        if (inflateCapacity == int.MinValue)
                        {
                            inflateBuffer.Capacity = (int)source.Length * 2;
                        }
                        else {
                            inflateBuffer.Capacity = inflateCapacity;
                        }
                    }
                    inflateBuffer.Position = 0L;
                    inflater = new System.IO.Compression.DeflateStream(source, System.IO.Compression.CompressionMode.Decompress);
                    chunkSize = 1000;
                    chunk = HAG.I(chunkSize);
                    // Reads in 1000-byte chunks and stops at the first short read: 2500 inflated
                    // bytes arrive as 1000, 1000 and 500, and the read of 500 ends the loop.
                    do
                    {
                        read = inflater.Read(chunk, 0, chunkSize);
                        if (read > 0)
                        {
                            inflateBuffer.Write(chunk, 0, read);
                        }
                    } while (read >= chunkSize);
                    result = inflateBuffer;
                }
                catch (Exception)
                {
                }
            }
            // Returns a copy of whichever shared buffer the last successful step set, so the
            // caller never holds the static stream itself.
            if (result != null)
            {
                return result.ToArray();
            }
            // With no buffer set, the bytes from the current position to the end of the stream are
            // returned as read.
            raw = HAG.I((int)checked(stream.Length - stream.Position));
            stream.Read(raw, 0, (int)FAG.I(raw));
            return raw;
        }
    }
}
