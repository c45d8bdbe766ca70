using System.Text;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Helpers on byte arrays.
    /// </summary>
    public static class BytesHelper
    {
        /// <summary>
        /// The bytes as hexadecimal digits, two to a byte, without separators (a hash as text).
        /// Null gives null.
        /// </summary>
        public static string ToHexString(this byte[] bytes, bool upperCase)
        {
            if (bytes == null)
                return null;
            string format = upperCase ? "X2" : "x2";
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString(format));
            }
            return sb.ToString();
        }
    }
}
