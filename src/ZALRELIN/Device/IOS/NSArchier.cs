/*
 * Builds and reads typedstream-style binary blobs. NSArchiver collects strings and writes one
 * fixed sequence of class-name records and byte runs around the first string. Add must therefore
 * be called before SaveAttributeBody or GetAttributeBody. NSUnarchiver checks a buffer's header,
 * then collects each length-prefixed string it can step to.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    class NSArchiver
    {
        const ushort magic = 0x0B04;
        const ushort lead = 0x8686;

        const string streamtyped = "streamtyped";

        /// <summary>
        /// Strings queued by Add. SaveAttributeBody writes only the first one and throws
        /// ArgumentOutOfRangeException when none was added.
        /// </summary>
        List<string> strings = new List<string>();

        public NSArchiver()
        {
        }

        static readonly byte[] space9 = new byte[] { 0x81, 0xE8, 0x03, 0x84, 0x01, 0x40, 0x84, 0x84, 0x84 };
        static readonly byte[] space3 = new byte[] { 0x00, 0x84, 0x84 };
        static readonly byte[] space6 = new byte[] { 0x00, 0x85, 0x92, 0x84, 0x84, 0x84 };
        static readonly byte[] space5 = new byte[] { 0x01, 0x95, 0x84, 0x01, 0x2B };
        static readonly byte[] space5_2 = new byte[] { 0x86, 0x92, 0x84, 0x84, 0x84 };
        static readonly byte[] space6_2 = new byte[] { 0x86, 0x84, 0x02, 0x69, 0x49, 0x01 };
        static readonly byte[] space4 = new byte[] { 0x92, 0x84, 0x84, 0x84 };
        static readonly byte[] space10 = new byte[] { 0x00, 0x85, 0x84, 0x01, 0x69, 0x01, 0x92, 0x84, 0x84, 0x84 };
        static readonly byte[] space10_2 = new byte[] { 0x00, 0x95, 0x84, 0x01, 0x69, 0x01, 0x92, 0x84, 0x98, 0x98 };
        static readonly byte[] space10_3 = new byte[] { 0x00, 0x95, 0x84, 0x01, 0x2A, 0x84, 0x9B, 0x9B, 0x00, 0x86 };

        public void Add(string value)
        {
            strings.Add(value);
        }

        public void SaveAttributeBody(Stream stream)
        {
            // The writer is not disposed, so the caller's stream stays open after writing.
            BinaryWriter writer = new BinaryWriter(stream, new UTF8Encoding(false));

            // BinaryWriter writes the ushort little-endian, followed by the 11 ASCII bytes of the
            // name; together they form the header that NSUnarchiver checks.
            writer.Write(magic);
            writer.Write(Encoding.UTF8.GetBytes(streamtyped));

            writer.Write(space9);

            WriteString(writer, "NSMutableAttributedString");
            writer.Write(space3);

            WriteString(writer, "NSAttributedString");
            writer.Write(space3);

            WriteString(writer, "NSObject");


            writer.Write(space6);

            WriteString(writer, "NSMutableString");
            writer.Write(space3);

            WriteString(writer, "NSString");
            writer.Write(space5);
            
            WriteString(writer, strings[0]);
            writer.Write(space6_2);
            // After the text comes its Length, which is the char count rather than the UTF-8 byte
            // count written above, using the same length encoding.
            WriteLength(writer, strings[0].Length);

            writer.Write(space4);

            WriteString(writer, "NSDictionary");
            writer.Write(space10_2);

            WriteString(writer, "__kIMMessagePartAttributeName");
            writer.Write(space5_2);

            WriteString(writer, "NSNumber");
            writer.Write(space3);

            WriteString(writer, "NSValue");
            writer.Write(space10_3);

            writer.Write(lead);
        }

        /// <summary>
        /// Writes a length prefix in one of three widths. Values up to 127 take one byte; 128 to
        /// 32767 take 0x81 then a little-endian ushort; larger values take 0x82 then a
        /// little-endian uint. For example, 200 gives 0x81, 0xC8, 0x00.
        /// </summary>
        void WriteLength(BinaryWriter writer, int value)
        {
            if (value > 32767)
            {
                writer.Write((byte)0x82);
                writer.Write((uint)value);
            }
            else if (value > 0x7F)
            {
                writer.Write((byte)0x81);
                writer.Write((ushort)value);
            }
            else
            {
                writer.Write((byte)value);
            }
        }

        /// <summary>
        /// The prefix counts UTF-8 bytes, so a string with multibyte characters gets a prefix
        /// larger than its Length.
        /// </summary>
        public void WriteString(BinaryWriter writer, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteLength(writer, bytes.Length);
            writer.Write(bytes);
        }

        public byte[] GetAttributeBody
        {
            get
            {
                // Builds the bytes afresh on each read, so strings added later show up in the next
                // result.
                using (var stream = new MemoryStream())
                {
                    SaveAttributeBody(stream);
                    return stream.ToArray();
                }
            }
        }
    }

    class NSUnarchiver
    {
        const ushort magic = 0x0B04;
        const ushort lead = 0x8686;

        const string streamtyped = "streamtyped";

        /// <summary>
        /// 字段属性说明可参照苹果官方文档中,NSArray,NSDictionary及格式化编码格式
        /// 必须关闭字对齐(Align->1)
        /// 字节对齐= 按照最大成员对齐
        /// [StructLayout(LayoutKind.Sequential, Pack = 1)]
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal unsafe struct Header
        {
            public UInt16 magic;
            /// <summary>
            /// With Pack = 1 the struct is 2 + 11 + 9 = 22 bytes, and Marshal.SizeOf returns that
            /// as the offset of the first string record.
            /// </summary>
            public fixed byte name[11];
            public fixed byte unknown1[9];
        }

        List<string> strings;

        /// <summary>
        /// Reads the strings of a typedstream such as a message's attachment info: after the
        /// header (magic, "streamtyped" and 9 bytes) come the string records. A null buffer, or
        /// one without that header, gives no strings.
        /// </summary>
        public NSUnarchiver(byte[] buffer)
        {
            strings = new List<string>();
            int index = Marshal.SizeOf(typeof(Header));
            if (buffer == null || buffer.Length < index)
            {
                return;
            }
            // BitConverter reads in machine byte order, which on little-endian hosts matches how
            // NSArchiver writes the magic.
            if (BitConverter.ToUInt16(buffer, 0) != magic ||
                Encoding.ASCII.GetString(buffer, 2, streamtyped.Length) != streamtyped)
            {
                return;
            }
            ReadStrings(buffer, ref index);
        }

        void ReadStrings(byte[] buffer, ref int index)
        {
            // Each record is read as 5 skipped bytes, a one-byte length and that many UTF-8 bytes,
            // looping while at least 6 bytes remain from index. For a 34-byte buffer, index 22
            // passes (22 <= 28), the length is read at 27, a 4-byte string at 28..31, and index
            // ends at 32, which stops the loop.
            while (index <= buffer.Length - 6)
            {
                index += 5;
                int count = buffer[index];
                index++;
                string name = Encoding.UTF8.GetString(buffer, index, count);
                index += count;
                strings.Add(name);
            }
            index += 2;
        }

        void ReadDictionary(byte[] buffer, ref int index)
        {
            
        }

        public IList<string> Strings { get { return strings; } }
    }
}
