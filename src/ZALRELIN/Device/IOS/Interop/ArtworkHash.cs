/*
 * Turns an ID into a folder name and a file name by hashing its UTF-8 text with a SHA-1 style
 * digest. CalcArtworkPath pads the bytes into 64-byte blocks, CalcArtworkPathIn folds each block
 * into a shared five-word state, and CalcArtworkHash formats the first nine digest bytes as hex.
 * The state must start from the five fixed words and take the blocks in order. The byte reversals
 * in the block loader and in SW32 give big-endian words only on a little-endian machine, because
 * both read uint values through their layout in memory.
 */
using System;
using System.Drawing.Imaging;


namespace ZALRELIN.Device.IOS.Interop
{
    internal static class ArtworkHash
    {
        /// <summary>
        /// Hashes the decimal text that long.ToString produces, so 42 and "42" give the same names.
        /// </summary>
        public static bool CalcArtworkHash(long ID, out string folderName, out string fileName)
        {
            return CalcArtworkHash(ID.ToString(), out folderName, out fileName);
        }

        /// <summary>
        /// Bytes are printed with {0:x}, which adds no zero padding: a first byte of 0x0a gives
        /// folder "a", and a 0x00 byte adds only "0". The folder name is therefore one or two
        /// characters and the file name eight to sixteen. The method always returns true, so the
        /// out values are the real result.
        /// </summary>
        public static bool CalcArtworkHash(string ID, out string folderName, out string fileName)
        {
            byte[] hash = CalcArtworkPath(System.Text.Encoding.UTF8.GetBytes(ID));
            folderName = string.Format("{0:x}", hash[0]);
            System.Text.StringBuilder filenamebuilder = new System.Text.StringBuilder(8 * 2 + 2);
            // Bytes 1 through 8 of the nine-byte digest prefix form the file name, because byte 0
            // went to the folder name.
            for (int i = 1; i < 9; i++)
            {
                filenamebuilder.AppendFormat("{0:x}", hash[i]);
            }
            fileName = filenamebuilder.ToString();

            return true;
        }

        /// <summary>
        /// Runs one 80-round compression of a 64-byte block from Ptr into the five-word state Tab.
        /// It reads Tab at the start and updates it in place by adding the round output to each
        /// word. Ptr must hold at least 64 bytes, which are read from index 0.
        /// </summary>
        private static unsafe void CalcArtworkPathIn(byte[] Ptr, uint[] Tab)
        {
            // Holds the 80-word message schedule as bytes, so the array can be pinned and read
            // through a uint pointer.
            byte[] ws = new byte[80 * 4];
            uint i, j, p;
            uint temp, a, b, c, d, e, va, vb, vc, vde;

            j = 0;
            p = 0;
            // Reverses each group of four input bytes so that, on a little-endian machine, ws32[k]
            // holds input bytes 4k to 4k+3 as a big-endian word. For example, bytes 0x01 0x02 0x03
            // 0x04 become the uint 0x01020304.
            for (i = 0; i < 16 * 4; i += 4)
            {
                ws[j] = Ptr[p + 3];
                ws[j + 1] = Ptr[p + 2];
                ws[j + 2] = Ptr[p + 1];
                ws[j + 3] = Ptr[p + 0];
                j += 4;
                p += 4;
            }

            fixed (void* wsptr = ws)
            {
                uint* ws32 = (uint*)wsptr;
                // Expands words 0 to 15 into words 16 to 79, four per pass: word t is word t-3 ^
                // t-8 ^ t-14 ^ t-16, rotated left by 1. temp keeps this pass's word 16 because
                // word 19 needs it as its t-3 term, written earlier in the same pass.
                for (i = 0; i < 16; i++)
                {
                    ws32[i * 4 + 16] = _rotl(ws32[i * 4 + 0] ^ ws32[i * 4 + 13] ^ ws32[i * 4 + 2] ^ ws32[i * 4 + 8], 1);
                    temp = ws32[i * 4 + 16];
                    ws32[i * 4 + 17] = _rotl(ws32[i * 4 + 1] ^ ws32[i * 4 + 14] ^ ws32[i * 4 + 9] ^ ws32[i * 4 + 3], 1);
                    ws32[i * 4 + 18] = _rotl(ws32[i * 4 + 15] ^ ws32[i * 4 + 4] ^ ws32[i * 4 + 10] ^ ws32[i * 4 + 2], 1);
                    ws32[i * 4 + 19] = _rotl(ws32[i * 4 + 5] ^ ws32[i * 4 + 11] ^ temp ^ ws32[i * 4 + 3], 1);
                }
                // The working values start from the current state. In the four loops below, each
                // pass does five rounds, and the five working values move among a, b, c, d, e, vb,
                // vc and vde from round to round. A given name therefore doesn't hold the same
                // value across rounds, and va and vc also serve as the index of the next schedule
                // word.
                a = Tab[0];
                b = Tab[1];
                c = Tab[2];
                d = Tab[3];
                e = Tab[4];
                va = 0;
                vb = 0;
                vc = 0;
                vde = 0;
                vde = Tab[4];
                // Rounds 0 to 19 mix with choice, (b & c) | (~b & d), and the constant 0x5a827999.
                // Each round adds rotl(x, 5), the mix, one schedule word, the fifth value and the
                // constant, then rotates one value right by 2.
                do
                {
                    va = b;
                    e = c;
                    e &= b;
                    va = ~va;
                    va &= d;
                    va |= e;
                    e = vde;
                    vb = a;
                    vb = _rotl(vb, 5);
                    vb += va;
                    va = vc;
                    vb += ws32[va + 0];
                    b = _rotr(b, 2);
                    vb = vb + e + 0x5a827999u;
                    vc = vb;
                    vb = _rotl(vb, 5);
                    e = b;
                    e &= a;
                    vde = d;
                    d = a;
                    d = ~d;
                    d &= c;
                    d |= e;
                    vb += d;
                    vb += ws32[va + 1];
                    d = vde;
                    e = b;
                    vb = vb + d + 0x5a827999u;
                    a = _rotr(a, 2);
                    vde = c;
                    c = vc;
                    vc = vb;
                    vb = _rotl(vb, 5);
                    b = c;
                    b = ~b;
                    b &= e;
                    d = a;
                    d &= c;
                    b |= d;
                    d = vc;
                    vb += b;
                    vb += ws32[va + 2];
                    b = vde;
                    b = vb + b + 0x5a827999u;
                    c = _rotr(c, 2);
                    vc = b;
                    b = _rotl(b, 5);
                    vde = e;
                    vb = d;
                    vb = ~vb;
                    vb &= a;
                    e = c;
                    e &= d;
                    vb |= e;
                    b += vb;
                    b += ws32[va + 3];
                    vb = vde;
                    vb = b + vb + 0x5a827999u;
                    e = c;
                    c = vc;
                    vde = a;
                    d = _rotr(d, 2);
                    b = c;
                    b = ~b;
                    vc = vb;
                    b &= e;
                    vb = _rotl(vb, 5);
                    a = d;
                    a &= c;
                    b |= a;
                    vb += b;
                    vb += ws32[va + 4];
                    b = vde;
                    vb = vb + b + 0x5a827999u;
                    b = vc;
                    va += 5;
                    c = _rotr(c, 2);
                    vde = e;
                    a = vb;
                    vc = va;
                } while (va < 20);
                va = 20;
                // Rounds 20 to 39 mix with the XOR of three values and the constant 0x6ed9eba1.
                // Here va alone indexes the schedule and steps by 5 each pass.
                do
                {
                    vb = _rotl(vb, 5);
                    e = d;
                    e ^= c;
                    e ^= b;
                    vb += e;
                    vb += ws32[va + 0];
                    e = vde;
                    vb = vb + e + 0x6ed9eba1u;
                    b = _rotr(b, 2);
                    vc = vb;
                    vb = _rotl(vb, 5);
                    e = d;
                    d = c;
                    d ^= b;
                    d ^= a;
                    vb += d;
                    vb += ws32[va + 1];
                    a = _rotr(a, 2);
                    vb = vb + e + 0x6ed9eba1u;
                    e = b;
                    b ^= a;
                    d = c;
                    c = vc;
                    b ^= c;
                    vc = vb;
                    vb = _rotl(vb, 5);
                    vb += b;
                    vb += ws32[va + 2];
                    c = _rotr(c, 2);
                    b = vb + d + 0x6ed9eba1u;
                    d = vc;
                    vb = e;
                    vc = b;
                    b = _rotl(b, 5);
                    e = a;
                    e ^= c;
                    e ^= d;
                    b += e;
                    b += ws32[va + 3];
                    d = _rotr(d, 2);
                    vb = b + vb + 0x6ed9eba1u;
                    b = c;
                    c = vc;
                    vc = vb;
                    e = b;
                    vb = _rotl(vb, 5);
                    e ^= d;
                    e ^= c;
                    vb += e;
                    vb += ws32[va + 4];
                    va += 5;
                    vb = vb + a + 0x6ed9eba1u;
                    c = _rotr(c, 2);
                    vde = b;
                    b = vc;
                    a = vb;
                } while (va < 40);
                vc = 40;
                // Rounds 40 to 59 mix with majority, ((c | b) & d) | (c & b), and the constant
                // 0x8f1bbcdc. In this loop vc holds the index, while va serves first as scratch
                // and is then reloaded from vc.
                do
                {
                    vb = _rotl(vb, 5);
                    vb += vde;
                    va = c;
                    va |= b;
                    va &= d;
                    e = c;
                    e &= b;
                    va |= e;
                    e = vc;
                    va += ws32[e + 0];
                    b = _rotr(b, 2);
                    vb = va + vb + 0x8f1bbcdcu;
                    vde = d;
                    d = vb;
                    vb = _rotl(vb, 5);
                    vb += vde;
                    e = b;
                    e |= a;
                    e &= c;
                    va = b;
                    va &= a;
                    e |= va;
                    va = vc;
                    e += ws32[va + 1];
                    a = _rotr(a, 2);
                    vb = vb + e + 0x8f1bbcdcu;
                    vde = c;
                    c = d;
                    vc = vb;
                    vb = _rotl(vb, 5);
                    vb += vde;
                    d = a;
                    d |= c;
                    d &= b;
                    e = a;
                    e &= c;
                    d |= e;
                    d += ws32[va + 2];
                    c = _rotr(c, 2);
                    vb = d + vb + 0x8f1bbcdcu;
                    vde = b;
                    b = vc;
                    vc = vb;
                    d = c;
                    d |= b;
                    d &= a;
                    vb = _rotl(vb, 5);
                    vb += vde;
                    e = c;
                    e &= b;
                    d |= e;
                    d += ws32[va + 3];
                    b = _rotr(b, 2);
                    vb = d + vb + 0x8f1bbcdcu;
                    d = b;
                    e = c;
                    c = vc;
                    vde = a;
                    b |= c;
                    b &= e;
                    vc = vb;
                    a = d;
                    a &= c;
                    b |= a;
                    b += ws32[va + 4];
                    vb = _rotl(vb, 5);
                    vb += vde;
                    va += 5;
                    vb = b + vb + 0x8f1bbcdcu;
                    b = vc;
                    c = _rotr(c, 2);
                    vde = e;
                    a = vb;
                    vc = va;
                } while (va < 60);
                va = 60;
                vc = 60;
                // Rounds 60 to 79 use the XOR mix again with the constant 0xca62c1d6. The first
                // round reads ws32[va] before va is reloaded from vc; on the first pass va is
                // already 60 from the line above.
                do
                {
                    vb = _rotl(vb, 5);
                    vb += vde;
                    e = d;
                    e ^= c;
                    e ^= b;
                    e += ws32[va + 0];
                    va = vc;
                    vb = vb + e + 0xca62c1d6u;
                    b = _rotr(b, 2);
                    e = c;
                    e ^= b;
                    e ^= a;
                    e += ws32[va + 1];
                    vde = d;
                    d = vb;
                    vb = _rotl(vb, 5);
                    vb += vde;
                    a = _rotr(a, 2);
                    vb = vb + e + 0xca62c1d6u;
                    e = b;
                    b ^= a;
                    vde = c;
                    c = d;
                    d = vb;
                    vb = _rotl(vb, 5);
                    vb += vde;
                    b ^= c;
                    b += ws32[va + 2];
                    c = _rotr(c, 2);
                    b = b + vb + 0xca62c1d6u;
                    vde = e;
                    e = b;
                    b = _rotl(b, 5);
                    b += vde;
                    vb = a;
                    vb ^= c;
                    vb ^= d;
                    vb += ws32[va + 3];
                    d = _rotr(d, 2);
                    vb = vb + b + 0xca62c1d6u;
                    b = c;
                    c = e;
                    vde = a;
                    a = vb;
                    e = b;
                    e ^= d;
                    vb = _rotl(vb, 5);
                    vb += vde;
                    e ^= c;
                    e += ws32[va + 4];
                    va += 5;
                    vb = vb + e + 0xca62c1d6u;
                    e = b;
                    vde = b;
                    c = _rotr(c, 2);
                    b = a;
                    a = vb;
                    vc = va;
                } while (va < 80);
                // Adds the final working values back into the state word by word, wrapping modulo
                // 2^32, so the next block continues from this block's result.
                va = Tab[0];
                va += vb;
                vb = Tab[1];
                vb += b;
                b = Tab[2];
                b += c;
                Tab[2] = b;
                b = Tab[3];
                b += d;
                Tab[3] = b;
                b = Tab[4];
                b += e;
                Tab[0] = va;
                Tab[1] = vb;
                Tab[4] = b;
            }
        }

        /// <summary>
        /// Pads ID into whole 64-byte blocks, compresses each block into a state seeded with five
        /// fixed words, and returns only the first nine digest bytes.
        /// </summary>
        private static unsafe byte[] CalcArtworkPath(byte[] ID)
        {
            uint MessageSize, BlockCount, Sequence;
            uint[] Hash = new uint[5];

            uint ByteCount, BitCount;
            uint i, N;
            uint temp, temp2;
            byte[] Buffer;

            // Every call begins from these same words, so equal IDs always give equal names.
            Hash[0] = 1732584193;
            Hash[1] = 4023233417;
            Hash[2] = 2562383102;
            Hash[3] = 271733878;
            Hash[4] = 3285377520;


            MessageSize = (uint)ID.Length;


            // Counts blocks: one per full 64 bytes, plus one for the tail, plus one more when the
            // tail leaves fewer than 8 bytes after the marker byte. A 10-byte ID needs 1 block (N
            // = 64). A 60-byte ID has a tail of 60, which is at least 56, so it needs 2 blocks (N
            // = 128). A 64-byte ID gets 1 + 1 = 2 blocks with a tail of 0.
            BlockCount = MessageSize;
            Sequence = BlockCount;
            BlockCount >>= 6;
            Sequence &= 63;
            BlockCount++;
            if (Sequence >= 56)
                BlockCount++;
            N = BlockCount;
            N <<= 6;
            Buffer = new byte[N];
            ByteCount = MessageSize;
            System.Array.Copy(ID, Buffer, ByteCount);
            // Writes the marker byte right after the message. Everything after it stays zero from
            // allocation, up to the eight-byte length trailer at the end.
            Buffer[ByteCount] = 128;
            // The trailer's last bytes carry the bit count. For a 10-byte ID, BitCount is 80, so
            // Buffer[N-1] is 80 and the other seven trailer bytes are zero. ByteCount >> 29 is the
            // part of the bit count above 32 bits, which is zero for any ID shorter than 2^29
            // bytes.
            BitCount = ByteCount * 8;
            ByteCount >>= 29;
            temp = ByteCount;
            temp >>= 24;
            temp2 = ByteCount;
            temp2 >>= 16;
            Buffer[N - 8] = (byte)temp;
            Buffer[N - 7] = (byte)temp2;
            temp = ByteCount;
            temp >>= 8;
            temp2 = BitCount;
            temp2 >>= 24;
            Buffer[N - 4] = (byte)temp;
            Buffer[N - 6] = (byte)temp2;
            temp = BitCount;
            temp2 = BitCount;
            temp >>= 16;
            temp2 >>= 8;
            Buffer[N - 5] = (byte)ByteCount;
            Buffer[N - 3] = (byte)temp;
            Buffer[N - 2] = (byte)temp2;
            Buffer[N - 1] = (byte)BitCount;

            i = 0;
            do
            {
                // Copies each block into its own array because CalcArtworkPathIn reads from index
                // 0. The do-while always runs at least once, and BlockCount is always at least 1.
                byte[] Block = new byte[64];
                System.Array.Copy(Buffer, (int)i, Block, 0, 64);
                CalcArtworkPathIn(Block, Hash);
                i += 64;
                BlockCount--;
            } while (BlockCount != 0);
            // Byte-swaps each state word so that, on a little-endian machine, the array's memory
            // holds the digest bytes in big-endian order, word 0 first.
            for (i = 0; i < 5; i++)
            {
                Hash[i] = SW32(Hash[i]);        //Swapping all values in hash
            }

            // Copies the first nine bytes of that memory: all of words 0 and 1 and the first byte
            // of word 2.
            byte[] Hasht = new byte[9];
            fixed (void* Hashptr = Hash)
            {
                System.Runtime.InteropServices.Marshal.Copy((System.IntPtr)Hashptr, Hasht, 0, 9);
            }

            return Hasht;
        }

        /// <summary>
        /// Reverses the four bytes of x, so 0x11223344 becomes 0x44332211.
        /// </summary>
        private static uint SW32(uint x)
        {
            return ((x & 0x000000ff) << 24) |
                                 ((x & 0x0000ff00) << 8) |
            ((x & 0x00ff0000) >> 8) |
            ((x & 0xff000000) >> 24);
        }
        /// <summary>
        /// Reverses the eight bytes of a 64-bit value in the same way.
        /// </summary>
        private static UInt64 SW64(UInt64 x)
        {
            return ((x & 0x00000000000000ff) << 56) |
                ((x & 0x000000000000ff00) << 40) |
                ((x & 0x0000000000ff0000) << 24) |
                ((x & 0x00000000ff000000) << 8) |
                ((x & 0x000000ff00000000) >> 8) |
                ((x & 0x0000ff0000000000) >> 24) |
                ((x & 0x00ff000000000000) >> 40) |
                ((x & 0xff00000000000000) >> 56);
        }


        /// <summary>
        /// Rotates left; callers in this class pass 1 or 5.
        /// </summary>
        private static uint _rotl(UInt32 value, int bits)
        {
            return (value << bits) | (value >> (32 - bits));
        }
        /// <summary>
        /// Rotates right; a right rotation by 2, as used here, equals a left rotation by 30.
        /// </summary>
        private static uint _rotr(UInt32 value, int bits)
        {
            return (value >> bits) | (value << (32 - bits));
        }
    }
}
