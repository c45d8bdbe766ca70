using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// The body of a note in NoteStore.sqlite (ZICNOTEDATA.ZDATA): a gzip-compressed protocol
    /// buffer, message 2 (document) holding message 3 (note) whose field 2 is the note's text and
    /// whose fields 5 are its attribute runs (formatting of consecutive spans of the text).
    /// </summary>
    internal static class NoteStoreBody
    {
        private const int WireVarint = 0;
        private const int Wire64 = 1;
        private const int WireLength = 2;
        private const int Wire32 = 5;

        /// <summary>
        /// The text of a note body; null when the data is not a note body. Data that is not
        /// compressed is read as it is.
        /// </summary>
        public static string GetText(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            try
            {
                byte[] message = IsGzip(data) ? Decompress(data) : data;
                byte[] document = FindField(message, 0, message.Length, 2);
                byte[] note = document == null ? null : FindField(document, 0, document.Length, 3);
                byte[] text = note == null ? null : FindField(note, 0, note.Length, 2);
                return text == null ? null : Encoding.UTF8.GetString(text);
            }
            catch (InvalidDataException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// A compressed note body holding <paramref name="text"/> as one attribute run of plain text.
        /// </summary>
        public static byte[] Create(string text)
        {
            text = text ?? string.Empty;
            byte[] run = Concat(Varint(Key(1, WireVarint)), Varint((ulong)text.Length));
            byte[] note = Concat(LengthField(2, Encoding.UTF8.GetBytes(text)), LengthField(5, run));
            byte[] document = Concat(Varint(Key(1, WireVarint)), Varint(0), Varint(Key(2, WireVarint)), Varint(0), LengthField(3, note));
            byte[] message = Concat(Varint(Key(1, WireVarint)), Varint(0), LengthField(2, document));
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress, true))
                {
                    gzip.Write(message, 0, message.Length);
                }
                return output.ToArray();
            }
        }

        private static bool IsGzip(byte[] data)
        {
            return data.Length > 2 && data[0] == 0x1f && data[1] == 0x8b;
        }

        private static byte[] Decompress(byte[] data)
        {
            using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>The bytes of the first length-delimited field <paramref name="number"/>; null when absent.</summary>
        private static byte[] FindField(byte[] data, int start, int end, int number)
        {
            int position = start;
            while (position < end)
            {
                ulong key = ReadVarint(data, ref position, end);
                int wire = (int)(key & 7);
                int field = (int)(key >> 3);
                switch (wire)
                {
                case WireVarint:
                    ReadVarint(data, ref position, end);
                    break;
                case Wire64:
                    position += 8;
                    break;
                case Wire32:
                    position += 4;
                    break;
                case WireLength:
                    {
                        ulong length = ReadVarint(data, ref position, end);
                        if (length > (ulong)(end - position))
                        {
                            throw new FormatException("Field length past the end of the message.");
                        }
                        if (field == number)
                        {
                            byte[] value = new byte[(int)length];
                            Array.Copy(data, position, value, 0, value.Length);
                            return value;
                        }
                        position += (int)length;
                        break;
                    }
                default:
                    throw new FormatException("Unknown wire type " + wire + ".");
                }
            }
            return null;
        }

        private static ulong ReadVarint(byte[] data, ref int position, int end)
        {
            ulong value = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                if (position >= end)
                {
                    throw new FormatException("Varint past the end of the message.");
                }
                byte b = data[position++];
                value |= (ulong)(b & 0x7f) << shift;
                if ((b & 0x80) == 0)
                {
                    return value;
                }
            }
            throw new FormatException("Varint longer than 64 bits.");
        }

        private static ulong Key(int field, int wire)
        {
            return (ulong)((field << 3) | wire);
        }

        private static byte[] Varint(ulong value)
        {
            using (MemoryStream output = new MemoryStream())
            {
                do
                {
                    byte b = (byte)(value & 0x7f);
                    value >>= 7;
                    output.WriteByte(value != 0 ? (byte)(b | 0x80) : b);
                }
                while (value != 0);
                return output.ToArray();
            }
        }

        private static byte[] LengthField(int field, byte[] value)
        {
            return Concat(Varint(Key(field, WireLength)), Varint((ulong)value.Length), value);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            using (MemoryStream output = new MemoryStream())
            {
                foreach (byte[] part in parts)
                {
                    output.Write(part, 0, part.Length);
                }
                return output.ToArray();
            }
        }
    }
}
