/*
 * Hashes a number's decimal text or a string's UTF-8 bytes through the byte-array overload of I,
 * giving the first hash byte as head and the next eight as tail, each formatted by a fixed
 * pattern. Byte-swap and 32-bit rotate helpers sit alongside.
 */
namespace A
{
    using System.Text;

    internal static partial class PQF
    {
        public static bool I(long value, out string head, out string tail) => 
            I(value.ToString(), out head, out tail);

        public static bool I(string text, out string head, out string tail)
        {
            byte[] hash = I(Encoding.UTF8.GetBytes(text));
            head = hash[0].ToString(VZF.I(0x77f1));
            StringBuilder builder = new StringBuilder(0x12);
            // Bytes 1 through 8 go to tail, so the hash must hold at least nine bytes.
            for (int i = 1; i < 9; i++)
            {
                builder.AppendFormat(VZF.I(0x77f4), hash[i]);
            }
            tail = builder.ToString();
            return true;
        }

        /// <summary>
        /// Reverses byte order, so 0x11223344 becomes 0x44332211.
        /// </summary>
        private static uint SwapBytes32(uint value) => 
            ((((value & 0xff) << 0x18) | ((value & 0xff00) << 8)) | ((value & 0xff0000) >> 8)) | ((value & 0xff000000) >> 0x18);

        private static ulong SwapBytes64(ulong value) => 
            ((((((((value & 0xffL) << 0x38) | ((value & 0xff00L) << 40)) | ((value & 0xff0000L) << 0x18)) | ((value & 0xff000000L) << 8)) | ((value & 0xff00000000L) >> 8)) | ((value & 0xff0000000000L) >> 0x18)) | ((value & 0xff000000000000L) >> 40)) | ((value & 0xff00000000000000UL) >> 0x38);

        /// <summary>
        /// Counts are taken mod 32; a count of 0 returns value unchanged, and
        /// RotateLeft(0x80000001, 1) gives 0x00000003.
        /// </summary>
        private static uint RotateLeft(uint value, int count) => 
            (value << (count & 0x1f)) | (value >> (((0x20 - count) & 0x1f) & 0x1f));

        private static uint RotateRight(uint value, int count) => 
            (value >> (count & 0x1f)) | (value << (((0x20 - count) & 0x1f) & 0x1f));
    }
}
