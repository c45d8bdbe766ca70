namespace ZALRELIN.Common
{
    /// <summary>
    /// Big-endian (network order) byte forms of integers.
    /// </summary>
    public static class BEBitConverter
    {
        /// <summary>
        /// The four bytes of the value, most significant first: 0x01020304 gives 01 02 03 04.
        /// </summary>
        public static byte[] GetBytes(int value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
