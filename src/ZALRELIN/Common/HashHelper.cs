/*
 * Computes MD5 and SHA-1 digests of byte arrays, streams, strings and files. Each method creates
 * its own hash object inside a using block, so no instance is shared between calls and each one is
 * disposed on return, even when hashing throws. The string and file forms turn the digest into hex
 * text through the ToHexString extension, and the caller chooses the letter case.
 */
using System.Text;
using System.Security.Cryptography;
using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Common
{
    public static class HashHelper
    {
        public static byte[] ComputeMD5(byte[] buffer)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(buffer);
            }
        }

        /// <summary>
        /// The stream is hashed from its current position to its end and is not disposed here. The
        /// caller keeps ownership and must rewind the stream first if earlier reads moved it.
        /// </summary>
        public static byte[] ComputeMD5(Stream stream)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(stream);
            }
        }

        /// <summary>
        /// Fixes UTF-8 and upper case, so the same text yields the same hex string on every call.
        /// </summary>
        public static string ComputeUTF8StrMD5(string value)
        {
            return ComputeMD5(value, Encoding.UTF8, true);
        }

        public static string ComputeMD5(string value, Encoding encoding, bool upperCase)
        {
            using (var md5 = MD5.Create())
            {
                byte[] buffer = encoding.GetBytes(value);
                byte[] hashBytes = md5.ComputeHash(buffer);
                return hashBytes.ToHexString(upperCase);
            }
        }

        public static string ComputeFileMD5(string fileName, bool upperCase)
        {
            // FileShare.ReadWrite lets the file be hashed while other handles hold it open for
            // reading or writing. A missing file makes File.Open throw FileNotFoundException.
            using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var md5 = MD5.Create())
            {
                byte[] hashBytes = md5.ComputeHash(stream);
                return hashBytes.ToHexString(upperCase);
            }
        }

        public static string ComputeFileSHA1(string fileName, bool upperCase)
        {
            using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sha = new SHA1Managed())
            {
                var hashBytes = sha.ComputeHash(stream);
                return hashBytes.ToHexString(upperCase);
            }
        }

        public static string ComputeSHA1(string value, Encoding encoding, bool upperCase)
        {
            using (var sha1 = new SHA1Managed())
            {
                byte[] hashBytes = sha1.ComputeHash(encoding.GetBytes(value));
                return hashBytes.ToHexString(upperCase);
            }
        }
    }
}
