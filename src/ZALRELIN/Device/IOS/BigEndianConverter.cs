using System;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Reads integers stored most significant byte first (as Manifest.mbdb keeps its fixed
    /// fields), whatever the byte order of the machine.
    /// </summary>
    internal static class BigEndianConverter
    {
        public static ushort ToUInt16(byte[] value, int startIndex)
        {
            return (ushort)Read(value, startIndex, 2);
        }

        public static uint ToUInt32(byte[] value, int startIndex)
        {
            return (uint)Read(value, startIndex, 4);
        }

        public static int ToInt32(byte[] value, int startIndex)
        {
            return (int)(uint)Read(value, startIndex, 4);
        }

        public static long ToInt64(byte[] value, int startIndex)
        {
            return (long)Read(value, startIndex, 8);
        }

        private static ulong Read(byte[] value, int startIndex, int count)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            if (startIndex < 0 || startIndex > value.Length - count)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            ulong result = 0;
            for (int i = 0; i < count; i++)
            {
                result = (result << 8) | value[startIndex + i];
            }
            return result;
        }
    }
}
