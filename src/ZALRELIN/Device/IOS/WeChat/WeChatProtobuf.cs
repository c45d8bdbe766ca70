using System;
using System.Text;

namespace ZALRELIN.Device.IOS.WeChat
{
    /// <summary>
    /// Reads the string fields of the small protobuf blobs WeChat keeps in its contact table
    /// (names and head image addresses).
    /// </summary>
    internal static class WeChatProtobuf
    {
        /// <summary>
        /// The first length-delimited field with the given number, as UTF-8 text; empty when the
        /// blob is missing, malformed or lacks the field.
        /// </summary>
        public static string GetString(byte[] data, int fieldNumber)
        {
            if (data == null)
            {
                return string.Empty;
            }
            int pos = 0;
            while (pos < data.Length)
            {
                ulong key;
                if (!ReadVarint(data, ref pos, out key))
                {
                    break;
                }
                int wireType = (int)(key & 7);
                int field = (int)(key >> 3);
                ulong value;
                switch (wireType)
                {
                    case 0:
                        if (!ReadVarint(data, ref pos, out value))
                        {
                            return string.Empty;
                        }
                        break;
                    case 1:
                        pos += 8;
                        break;
                    case 2:
                        if (!ReadVarint(data, ref pos, out value) || value > (ulong)(data.Length - pos))
                        {
                            return string.Empty;
                        }
                        if (field == fieldNumber)
                        {
                            return Encoding.UTF8.GetString(data, pos, (int)value);
                        }
                        pos += (int)value;
                        break;
                    case 5:
                        pos += 4;
                        break;
                    default:
                        return string.Empty;
                }
            }
            return string.Empty;
        }

        private static bool ReadVarint(byte[] data, ref int pos, out ulong value)
        {
            value = 0;
            for (int shift = 0; shift < 64 && pos < data.Length; shift += 7)
            {
                byte b = data[pos++];
                value |= (ulong)(b & 0x7f) << shift;
                if ((b & 0x80) == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
