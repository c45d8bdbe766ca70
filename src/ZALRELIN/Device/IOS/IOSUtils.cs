using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    internal static class IOSUtils
    {
        #region Common
        /// <summary>
        /// Seeded from a new Guid so that instances started close together don't produce the same
        /// sequence. Random is not thread-safe, and this instance is shared by every helper here.
        /// </summary>
        private static readonly Random random = new Random(Guid.NewGuid().GetHashCode());

        public static bool IsEmail(string number)
        {
            if (!string.IsNullOrEmpty(number)
                && number.Contains("@"))
            {
                return true;
            }
            return false;
        }

        public static string GetRandomFileName()
        {
            StringBuilder nameBuilder = new StringBuilder(4);
            for (int i = 0; i < 4; i++) //4位随机字符
            {
                // Next's upper bound is exclusive, so letters run A–Y: 'Z' never appears.
                nameBuilder.Append((char)('A' + random.Next(0, 25)));
            }
            return nameBuilder.ToString();
        }

        public static long GenerateRandomLongId()
        {
            long result;    //确保ID随机且不和数据库自动生成的自动增长id冲突
            do
            {
                byte[] bytes = new byte[sizeof(long)];
                random.NextBytes(bytes);
                result = BitConverter.ToInt64(bytes, 0);
            } while (result >= -100 && result <= 100);

            return result;
        }

        public static int GenerateRandomIntId()
        {
            int result;    //确保ID随机且不和数据库自动生成的自动增长id冲突
            do
            {
                byte[] bytes = new byte[sizeof(int)];
                random.NextBytes(bytes);
                result = BitConverter.ToInt32(bytes, 0);
            } while (result >= -100 && result <= 100);

            return result;
        }

        public static string GetRandomFolderName()
        {
            // Gives "F00" through "F98"; the exclusive bound means 99 never appears.
            return string.Format("F{0:d2}", random.Next(0, 99));
        }

        public static string GetSHA1String(string value)
        {
            return HashHelper.ComputeSHA1(value, Encoding.Unicode, true);
        }

        public static string GetStrMD5(string value)
        {
            return HashHelper.ComputeUTF8StrMD5(value);
        }

        public static void DeleteFile(string fileName)
        {
            FileUtils.SafeDeleteFile(fileName, DeleteFileOption.ForceDelete);
        }

        /// <summary>
        /// Joins two device paths with one '/' between them, whatever the host system.
        /// </summary>
        public static string PathCombile(string path1, string path2)
        {
            return UnixPath.Combine(path1, path2);
        }

        /// <summary>
        /// Local time of a number of seconds since 1970 (Unix time), as the device stores it.
        /// </summary>
        public static DateTime DateTimeFrom1970(long seconds)
        {
            return DateTimeUtils.DateTimeFrom1970(seconds);
        }

        /// <summary>
        /// Whole seconds since 1970 (Unix time) of a time; an Unspecified time counts as local.
        /// </summary>
        public static long DateTimeTo1970(DateTime time)
        {
            return (long)Math.Floor(DateTimeUtils.ToEpoch1970(time));
        }

        /// <summary>
        /// The SHA-1 of a file's contents (20 bytes), as a backup manifest records it; null when
        /// the file does not exist.
        /// </summary>
        public static byte[] GetBytesHash(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return null;
            using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(stream);
            }
        }

        /// <summary>
        /// The index of the first occurrence of <paramref name="pattern"/> in
        /// <paramref name="data"/> at or after <paramref name="startIndex"/>; -1 when there is none.
        /// </summary>
        public static int FindIndex(byte[] data, byte[] pattern, int startIndex)
        {
            if (data == null || pattern == null || pattern.Length == 0 || startIndex < 0)
                return -1;
            int last = data.Length - pattern.Length;
            for (int i = startIndex; i <= last; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The blob in a column of a row; null when the column is missing, NULL or not a blob.
        /// </summary>
        public static byte[] SafeGetBuffer(DataRow row, string columnName)
        {
            if (row == null || !row.Table.Columns.Contains(columnName))
                return null;
            return row[columnName] as byte[];
        }

        /// <summary>
        /// Reads a whole file into <paramref name="buffer"/>; false (and a null buffer) when the
        /// file does not exist or cannot be read.
        /// </summary>
        public static bool GetFileBuffer(string fileName, out byte[] buffer)
        {
            buffer = null;
            try
            {
                if (!File.Exists(fileName))
                    return false;
                using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    buffer = new byte[stream.Length];
                    int offset = 0;
                    int read;
                    while (offset < buffer.Length && (read = stream.Read(buffer, offset, buffer.Length - offset)) > 0)
                    {
                        offset += read;
                    }
                }
                return true;
            }
            catch (IOException e)
            {
                Loger.WriteLine("Read file " + fileName + " error.", e);
            }
            catch (UnauthorizedAccessException e)
            {
                Loger.WriteLine("Read file " + fileName + " error.", e);
            }
            buffer = null;
            return false;
        }

        /// <summary>
        /// The length of a file in bytes; 0 when it does not exist.
        /// </summary>
        public static long GetFileSize(string fileName)
        {
            FileInfo info = new FileInfo(fileName);
            return info.Exists ? info.Length : 0;
        }

        /// <summary>
        /// Replaces, in place, the bytes of an UTF-8 (or ASCII) XML text that XML 1.0 does not allow
        /// (control characters other than tab, line feed and carriage return) with spaces, so that
        /// a reader that checks characters accepts it. Bytes of multi-byte characters are all
        /// 0x80 or above and are left alone.
        /// </summary>
        public static void ReplaceInvalidateXmlCharToSpace(byte[] buffer)
        {
            if (buffer == null)
                return;
            for (int i = 0; i < buffer.Length; i++)
            {
                byte b = buffer[i];
                if (b < 0x20 && b != 0x09 && b != 0x0A && b != 0x0D)
                {
                    buffer[i] = 0x20;
                }
            }
        }
        #endregion
    }
}
