/*
 * Hashes a value's UTF-8 text and splits the hash into a one-byte head string and an eight-byte
 * tail string, alongside helpers that reverse byte order and rotate 32-bit values.
 */
using System;
using System.Text;

namespace A
{
    internal static partial class WFF
    {
        /// <summary>
        /// The number's decimal text is hashed, so 42 and "42" give the same parts.
        /// </summary>
        public static bool I(long value, out string head, out string tail)
        {
            return WFF.I(value.ToString(), out head, out tail);
        }

        /// <summary>
        /// Builds the hex hash parts of the given text.
        /// </summary>
        /// <param name="value">a specially pattern for generating the hash code</param>
        public static bool I(string value, out string head, out string tail)
        {
            // The hash needs at least nine bytes: byte 0 forms head, bytes 1 to 8 form tail, and
            // any further bytes are ignored.
            byte[] hash = WFF.I(Encoding.UTF8.GetBytes(value));
            head = hash[0].ToString(XNF.I(17363));

            StringBuilder strValues = new StringBuilder(18);
            for (int idx = 1; idx < 9; idx++)
            {
                strValues.AppendFormat(XNF.I(17366), hash[idx]);
            }
            tail = strValues.ToString();
            return true;
        }

        /// <summary>
        /// Endian conversion
        /// </summary>
        private static uint Z(uint I)
        {
            // Example: 0x11223344 becomes 0x44332211.
            return ((I & 0x000000FF) << 24) | ((I & 0x0000FF00) << 8) | ((I & 0x00FF0000) >> 8) | ((I & 0xFF000000) >> 24);
        }

        /// <summary>
        /// Endian conversion
        /// </summary>
        private static UInt64 AB(UInt64 I)
        {
            return ((I & 0x00000000000000FF) << 56) |
                            ((I & 0x000000000000FF00) << 40) |
                            ((I & 0x0000000000FF0000) << 24) |
                            ((I & 0x00000000FF000000) << 8) |
                            ((I & 0x000000FF00000000) >> 8) |
                            ((I & 0x0000FF0000000000) >> 24) |
                            ((I & 0x00FF000000000000) >> 40) |
                            ((I & 0xFF00000000000000) >> 56);
        }

        private static uint I(uint I, int Z)
        {
            return (I << Z) | (I >> (32 - Z));
        }

        /// <summary>
        /// Rotates right; with the same Z it undoes the left rotation.
        /// </summary>
        private static uint Z(uint I, int Z)
        {
            return (I >> Z) | (I << (32 - Z));
        }

    }
}
