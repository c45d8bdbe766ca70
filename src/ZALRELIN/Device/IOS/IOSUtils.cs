using System;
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
        #endregion
    }
}
