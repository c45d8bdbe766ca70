using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Helpers over IFileStreamSource.
    /// </summary>
    public static class IStreamSourceHelper
    {
        /// <summary>
        /// The SHA-1 of the content as hex text, in upper or lower case.
        /// </summary>
        public static string ComputeSHA1(IFileStreamSource source, bool upperCase)
        {
            byte[] hash;
            using (Stream stream = source.OpenRead(FileOptions.SequentialScan))
            using (SHA1 sha1 = SHA1.Create())
            {
                hash = sha1.ComputeHash(stream);
            }
            StringBuilder text = new StringBuilder(hash.Length * 2);
            string format = upperCase ? "X2" : "x2";
            foreach (byte b in hash)
            {
                text.Append(b.ToString(format));
            }
            return text.ToString();
        }
    }
}
