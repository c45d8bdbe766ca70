using System;

namespace ZALRELIN.Common
{
    /// <summary>
    /// UUIDs as the device keeps them: text in upper case ("1B4E28BA-2FA1-11D2-883F-B9A761BDE3FB")
    /// and 16 bytes in RFC 4122 order (the first three fields big-endian, unlike
    /// Guid.ToByteArray).
    /// </summary>
    public static class GuidHelper
    {
        /// <summary>The UUID in upper-case text with hyphens.</summary>
        public static string ToUUIDString(Guid guid)
        {
            return guid.ToString("D").ToUpperInvariant();
        }

        /// <summary>The 16 bytes of a UUID text, in RFC 4122 order.</summary>
        public static byte[] GetBytes(string uuid)
        {
            byte[] bytes = new Guid(uuid).ToByteArray();
            SwapFields(bytes);
            return bytes;
        }

        /// <summary>The UUID of 16 bytes in RFC 4122 order.</summary>
        public static Guid Parse(byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");
            if (bytes.Length != 16)
                throw new ArgumentException("A UUID is 16 bytes.", "bytes");
            byte[] copy = (byte[])bytes.Clone();
            SwapFields(copy);
            return new Guid(copy);
        }

        /// <summary>Turns the first three fields between little-endian (Guid) and big-endian (RFC 4122).</summary>
        private static void SwapFields(byte[] b)
        {
            Array.Reverse(b, 0, 4);
            Array.Reverse(b, 4, 2);
            Array.Reverse(b, 6, 2);
        }
    }
}
