/*
 * Turns a resource stream into a byte array, DES-decrypting it and then Deflate-inflating it as
 * selected by flag bits in a 4-byte header. I(Stream) takes a static lock because both stages
 * write into the shared static decryptBuffer and inflateBuffer. I(long, Stream) calls I(Stream),
 * and if that throws HostProtectionException it runs the same work again without the lock. The DES
 * key is read from the stream, but when that key is all zero bytes the executing assembly's public
 * key token is used instead.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using System.IO.Compression;


namespace A
{
    internal class WNF
    {
        private static readonly System.IO.MemoryStream decryptBuffer = MWF.I;
        private static readonly System.IO.MemoryStream inflateBuffer = MWF.I;
        private static readonly object syncLock = new object();
        
        private static readonly int decryptCapacity = int.MaxValue;
        private static readonly int inflateCapacity = int.MinValue;

        /// <summary>
        /// Static field initializers run before this body, so both buffers end up as new empty
        /// MemoryStreams, whatever MWF.I gave them.
        /// </summary>
        static WNF()
        {
            decryptBuffer = new MemoryStream(0);
            inflateBuffer = new MemoryStream(0);
        }

        /// <summary>
        /// Reads the public key token from the assembly's full name as 8 bytes.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly)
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
                    return LOF.I;
                }
                
                // 15 is the length of "PublicKeyToken=", so index now points at the first hex
                // digit.
                index += 15;
                // An assembly without a token shows "null" here; this returns LOF.I.
                if (fullName[index] == 'n' || fullName[index] == 'N')
                {
                    return LOF.I;
                }

                
                // The token is 16 hex digits, which is 8 bytes.
                string s = fullName.Substring(index, 16);
                long bKey = long.Parse(s, System.Globalization.NumberStyles.HexNumber);
                byte[] bKeyArr = BitConverter.GetBytes(bKey);
                // On a little-endian host, GetBytes puts the low byte first, and reversing
                // restores the text order. For example, "0123456789abcdef" gives 01 23 45 67 89 ab
                // cd ef.
                Array.Reverse(bKeyArr);
                
                return bKeyArr;
            }
            catch
            {
            }

            // Any exception in parsing, such as a name cut short, ends here with null.
            return null;
        }

        internal static byte[] I(Stream input)
        {
            byte[] result;
            lock (syncLock)
            {
                result = WNF.Z(97L, input);
            }
            return result;
        }

        internal static byte[] I(long key, Stream input)
        {
            try
            {
                return WNF.I(input);
            }
            catch (System.Security.HostProtectionException)
            {
                return WNF.Z(97L, input);
            }
        }


        internal static byte[] Z(long key, Stream input)
        {
            Stream stream = input;
            MemoryStream memoryStream = MWF.I;
            ushort flags = (ushort)input.ReadByte();
            // The first byte is bit-inverted to give the flags. For example, 0xF5 inverts to 0x0A,
            // which sets bit 2 (decrypt) and bit 8 (inflate). At end of stream, ReadByte's -1
            // inverts to 0, so no flags are set.
            flags = (ushort)(~(int)flags);
            // Skips bytes 2 to 4 of the 4-byte header.
            for (int i = 1; i < 4; i++)
            {
                int skipped = input.ReadByte();
            }
            if ((flags & 2) != 0)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] iv = MOF.I(8);
                // The header is followed by an 8-byte IV and then an 8-byte key.
                int ivLength = input.Read(iv, 0, 8);
                des.IV = iv;
                byte[] desKey = MOF.I(8);
                input.Read(desKey, 0, 8);
                bool emptyKey = true;
                byte[] keyBytes = desKey;
                for (int j = 0; j < keyBytes.Length; j++)
                {
                    byte b = keyBytes[j];
                    if (b != 0)
                    {
                        emptyKey = false;
                        break;
                    }
                }
                if (emptyKey)
                {
                    desKey = WNF.GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }
                des.Key = desKey;
                if (WNF.decryptBuffer == null)
                {
                    if (WNF.decryptCapacity == 2147483647)
                    {
                        WNF.decryptBuffer.Capacity = (int)input.Length;
                    }
                    else
                    {
                        WNF.decryptBuffer.Capacity = WNF.decryptCapacity;
                    }
                }
                WNF.decryptBuffer.Position = 0L;
                ICryptoTransform decryptor = des.CreateDecryptor();
                int inputBlockSize = decryptor.InputBlockSize;
                int outputBlockSize = decryptor.OutputBlockSize;
                byte[] outputBlock = MOF.I(decryptor.OutputBlockSize);
                byte[] inputBlock = MOF.I(decryptor.InputBlockSize);
                int position;
                // Full blocks are decrypted while at least one more byte follows them, so the last
                // block always goes to TransformFinalBlock, which removes the padding. Trace: the
                // data starts at 20 with length 44; the blocks at 20 and 28 are decrypted, and the
                // block at 36 is the final one.
                for (position = (int)input.Position; position + inputBlockSize < input.Length; position += inputBlockSize)
                {
                    int read = input.Read(inputBlock, 0, inputBlockSize);
                    int written = decryptor.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
                    WNF.decryptBuffer.Write(outputBlock, 0, written);
                }
                int lastRead = input.Read(inputBlock, 0, (int)(input.Length - position));
                byte[] finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(input.Length - position));
                WNF.decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
                // Switching stream to the decrypted buffer makes the inflate step read plaintext.
                stream = WNF.decryptBuffer;
                stream.Position = 0L;
                memoryStream = WNF.decryptBuffer;
            }
            if ((flags & 8) != 0)
            {
                try
                {
                    if (WNF.inflateBuffer == null)
                    {
                        if (WNF.inflateCapacity == -2147483648)
                        {
                            WNF.inflateBuffer.Capacity = (int)stream.Length * 2;
                        }
                        else
                        {
                            WNF.inflateBuffer.Capacity = WNF.inflateCapacity;
                        }
                    }
                    WNF.inflateBuffer.Position = 0L;
                    // Inflates from either the decrypted buffer or the raw input, depending on
                    // whether bit 2 was set.
                    DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress);
                    int bufferSize = 1000;
                    byte[] buffer = MOF.I(bufferSize);
                    int read;
                    do
                    {
                        read = deflateStream.Read(buffer, 0, bufferSize);
                        if (read > 0)
                        {
                            WNF.inflateBuffer.Write(buffer, 0, read);
                        }
                    }
                    while (read >= bufferSize);
                    memoryStream = WNF.inflateBuffer;
                }
                catch (Exception)
                {
                }
            }
            if (memoryStream != null)
            {
                return memoryStream.ToArray();
            }
            // When memoryStream is null, the remaining input bytes are returned unchanged.
            byte[] rest = MOF.I((int)(input.Length - input.Position));
            int restRead = input.Read(rest, 0, rest.Length);
            return rest;
        }
    }
}
