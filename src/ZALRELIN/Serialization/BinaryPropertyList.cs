using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// Reads and writes Apple's binary property list format "bplist00": the header, the objects,
    /// the offset table and the 32-byte trailer, all numbers big-endian. Strings become string,
    /// integers int (or long/ulong when they do not fit), reals double, dates DateTime (local
    /// time), data byte[], arrays NSArray and dictionaries NSDictionary. A keyed-archiver UID
    /// (marker 0x8) is read as a one-entry dictionary whose key is the uidKey given by the caller,
    /// and such a dictionary is written back as a UID.
    /// </summary>
    internal static class BinaryPropertyList
    {
        static readonly byte[] header = Encoding.ASCII.GetBytes("bplist00");

        /// <summary>Seconds are counted from 2001-01-01 00:00:00 UTC, Apple's reference date.</summary>
        internal static readonly DateTime ReferenceDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Nesting deeper than this is taken as a reference cycle in damaged data.</summary>
        const int MaxDepth = 512;

        /// <summary>
        /// True when the buffer starts with the "bplist" signature (any version).
        /// </summary>
        public static bool IsBinary(byte[] data)
        {
            if (data == null || data.Length < 6)
            {
                return false;
            }
            for (int i = 0; i < 6; i++)
            {
                if (data[i] != header[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses a whole binary plist and returns its top object. Malformed data (bad header,
        /// offsets outside the buffer, unknown markers, reference cycles) throws FormatException.
        /// </summary>
        public static object Read(byte[] data, string uidKey)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (!IsBinary(data) || data.Length < header.Length + 32)
            {
                throw new FormatException("Not a binary property list.");
            }

            int trailer = data.Length - 32;
            int offsetIntSize = data[trailer + 6];
            int objectRefSize = data[trailer + 7];
            ulong numObjects = ReadUInt(data, trailer + 8, 8);
            ulong topObject = ReadUInt(data, trailer + 16, 8);
            ulong offsetTableOffset = ReadUInt(data, trailer + 24, 8);

            if (offsetIntSize < 1 || offsetIntSize > 8 || objectRefSize < 1 || objectRefSize > 8
                || numObjects == 0 || topObject >= numObjects
                || offsetTableOffset < (ulong)header.Length
                || offsetTableOffset + numObjects * (ulong)offsetIntSize > (ulong)trailer)
            {
                throw new FormatException("Damaged binary property list trailer.");
            }

            var reader = new Reader
            {
                data = data,
                objectRefSize = objectRefSize,
                offsets = new int[numObjects],
                uidKey = uidKey,
                limit = (int)offsetTableOffset
            };
            for (ulong i = 0; i < numObjects; i++)
            {
                ulong offset = ReadUInt(data, (int)offsetTableOffset + (int)i * offsetIntSize, offsetIntSize);
                if (offset < (ulong)header.Length || offset >= offsetTableOffset)
                {
                    throw new FormatException("Object offset outside the object area.");
                }
                reader.offsets[i] = (int)offset;
            }
            return reader.ReadObject((int)topObject, 0);
        }

        static ulong ReadUInt(byte[] data, int offset, int count)
        {
            if (offset < 0 || offset + count > data.Length)
            {
                throw new FormatException("Binary property list ends early.");
            }
            ulong value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }

        class Reader
        {
            public byte[] data;
            public int[] offsets;
            public int objectRefSize;
            public string uidKey;
            public int limit;

            public object ReadObject(int index, int depth)
            {
                if (index < 0 || index >= offsets.Length)
                {
                    throw new FormatException("Object reference out of range.");
                }
                if (depth > MaxDepth)
                {
                    throw new FormatException("Binary property list nests too deep (reference cycle).");
                }

                int pos = offsets[index];
                byte marker = data[pos];
                int type = marker >> 4;
                int info = marker & 0x0F;
                pos++;

                switch (type)
                {
                    case 0x0:
                        if (info == 0x0) return null;
                        if (info == 0x8) return false;
                        if (info == 0x9) return true;
                        break;
                    case 0x1:
                        return ReadInteger(pos, info);
                    case 0x2:
                        if (info == 2) return (double)BitConverterFloat(pos);
                        if (info == 3) return BitConverterDouble(pos);
                        break;
                    case 0x3:
                        if (info == 3)
                        {
                            double seconds = BitConverterDouble(pos);
                            return ReferenceDate.AddTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond)).ToLocalTime();
                        }
                        break;
                    case 0x4:
                        {
                            int count = ReadCount(ref pos, info);
                            Check(pos, count);
                            byte[] bytes = new byte[count];
                            Buffer.BlockCopy(data, pos, bytes, 0, count);
                            return bytes;
                        }
                    case 0x5:
                        {
                            int count = ReadCount(ref pos, info);
                            Check(pos, count);
                            return Encoding.ASCII.GetString(data, pos, count);
                        }
                    case 0x6:
                        {
                            int count = ReadCount(ref pos, info);
                            Check(pos, count * 2);
                            return Encoding.BigEndianUnicode.GetString(data, pos, count * 2);
                        }
                    case 0x8:
                        {
                            Check(pos, info + 1);
                            var uid = new NSDictionary();
                            uid.Add(uidKey, ToInteger(ReadUInt(data, pos, info + 1)));
                            return uid;
                        }
                    case 0xA:
                        {
                            int count = ReadCount(ref pos, info);
                            Check(pos, count * objectRefSize);
                            var array = new NSArray(count);
                            for (int i = 0; i < count; i++)
                            {
                                array.Add(ReadObject(ReadRef(pos + i * objectRefSize), depth + 1));
                            }
                            return array;
                        }
                    case 0xD:
                        {
                            int count = ReadCount(ref pos, info);
                            Check(pos, count * 2 * objectRefSize);
                            var dict = new NSDictionary();
                            for (int i = 0; i < count; i++)
                            {
                                string key = ReadObject(ReadRef(pos + i * objectRefSize), depth + 1) as string;
                                if (key == null)
                                {
                                    throw new FormatException("Dictionary key is not a string.");
                                }
                                dict[key] = ReadObject(ReadRef(pos + (count + i) * objectRefSize), depth + 1);
                            }
                            return dict;
                        }
                }
                throw new FormatException(string.Format("Unknown binary property list marker 0x{0:X2}.", marker));
            }

            object ReadInteger(int pos, int info)
            {
                if (info > 4)
                {
                    throw new FormatException("Integer too wide.");
                }
                int size = 1 << info;
                Check(pos, size);
                if (size == 16)
                {
                    // 128-bit integers are written for values above long.MaxValue; only those
                    // with a zero high half are representable here.
                    if (ReadUInt(data, pos, 8) != 0)
                    {
                        throw new FormatException("Integer does not fit in 64 bits.");
                    }
                    return ToInteger(ReadUInt(data, pos + 8, 8));
                }
                ulong raw = ReadUInt(data, pos, size);
                if (size == 8)
                {
                    // 8-byte integers are signed; 1, 2 and 4-byte ones are unsigned.
                    long signed = unchecked((long)raw);
                    if (signed >= int.MinValue && signed <= int.MaxValue)
                    {
                        return (int)signed;
                    }
                    return signed;
                }
                return ToInteger(raw);
            }

            static object ToInteger(ulong value)
            {
                if (value <= int.MaxValue) return (int)value;
                if (value <= long.MaxValue) return (long)value;
                return value;
            }

            float BitConverterFloat(int pos)
            {
                Check(pos, 4);
                return BitConverter.ToSingle(BitConverter.GetBytes((uint)ReadUInt(data, pos, 4)), 0);
            }

            double BitConverterDouble(int pos)
            {
                Check(pos, 8);
                return BitConverter.Int64BitsToDouble(unchecked((long)ReadUInt(data, pos, 8)));
            }

            int ReadCount(ref int pos, int info)
            {
                if (info != 0x0F)
                {
                    return info;
                }
                Check(pos, 1);
                byte marker = data[pos];
                if ((marker >> 4) != 0x1)
                {
                    throw new FormatException("Object count is not an integer.");
                }
                int size = 1 << (marker & 0x0F);
                if (size > 8)
                {
                    throw new FormatException("Object count too wide.");
                }
                ulong count = ReadUInt(data, pos + 1, size);
                if (count > int.MaxValue)
                {
                    throw new FormatException("Object count too large.");
                }
                pos += 1 + size;
                return (int)count;
            }

            int ReadRef(int pos)
            {
                ulong value = ReadUInt(data, pos, objectRefSize);
                if (value >= (ulong)offsets.Length)
                {
                    throw new FormatException("Object reference out of range.");
                }
                return (int)value;
            }

            void Check(int pos, long count)
            {
                if (count < 0 || pos + count > limit)
                {
                    throw new FormatException("Object runs past the object area.");
                }
            }
        }

        /// <summary>
        /// Serializes root and everything under it. Equal strings are stored once. Types with no
        /// plist form throw ArgumentException.
        /// </summary>
        public static byte[] Write(object root, string uidKey)
        {
            var writer = new Writer { uidKey = uidKey };
            int top = writer.Flatten(root, 0);
            return writer.Emit(top);
        }

        class Writer
        {
            public string uidKey;
            readonly List<object> objects = new List<object>();
            // Children of containers, by object index, as object indexes.
            readonly Dictionary<int, int[]> children = new Dictionary<int, int[]>();
            readonly Dictionary<string, int> strings = new Dictionary<string, int>(StringComparer.Ordinal);

            /// <summary>
            /// Assigns an index to value and, for containers, to every child (keys first).
            /// </summary>
            public int Flatten(object value, int depth)
            {
                if (depth > MaxDepth)
                {
                    throw new ArgumentException("Property list nests too deep (does a container contain itself?).");
                }

                value = PropertyListValue.Normalize(value);
                string text = value as string;
                if (text != null)
                {
                    int existing;
                    if (strings.TryGetValue(text, out existing))
                    {
                        return existing;
                    }
                    strings[text] = objects.Count;
                }

                int index = objects.Count;
                objects.Add(value);

                IDictionary dict = value as IDictionary;
                if (dict != null && !IsUid(dict))
                {
                    var keys = new List<object>();
                    var values = new List<object>();
                    foreach (DictionaryEntry entry in dict)
                    {
                        if (!(entry.Key is string))
                        {
                            throw new ArgumentException("Property list dictionary keys must be strings.");
                        }
                        keys.Add(entry.Key);
                        values.Add(entry.Value);
                    }
                    var refs = new int[keys.Count * 2];
                    for (int i = 0; i < keys.Count; i++)
                    {
                        refs[i] = Flatten(keys[i], depth + 1);
                    }
                    for (int i = 0; i < values.Count; i++)
                    {
                        refs[keys.Count + i] = Flatten(values[i], depth + 1);
                    }
                    children[index] = refs;
                }
                else if (value is IList && !(value is byte[]))
                {
                    IList list = (IList)value;
                    var refs = new int[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        refs[i] = Flatten(list[i], depth + 1);
                    }
                    children[index] = refs;
                }
                return index;
            }

            bool IsUid(IDictionary dict)
            {
                if (uidKey == null || dict.Count != 1 || !dict.Contains(uidKey))
                {
                    return false;
                }
                object id = dict[uidKey];
                return id is int || id is long || id is uint || id is ulong || id is short || id is ushort || id is byte;
            }

            public byte[] Emit(int top)
            {
                int refSize = objects.Count <= 0xFF ? 1 : objects.Count <= 0xFFFF ? 2 : 4;
                using (var stream = new MemoryStream())
                {
                    stream.Write(header, 0, header.Length);
                    var offsets = new long[objects.Count];
                    for (int i = 0; i < objects.Count; i++)
                    {
                        offsets[i] = stream.Position;
                        WriteObject(stream, i, refSize);
                    }

                    long tableOffset = stream.Position;
                    int offsetSize = tableOffset <= 0xFF ? 1 : tableOffset <= 0xFFFF ? 2 : tableOffset <= 0xFFFFFFFFL ? 4 : 8;
                    foreach (long offset in offsets)
                    {
                        WriteUInt(stream, (ulong)offset, offsetSize);
                    }

                    // Trailer: 5 unused bytes, sort version, offset size, ref size, object count,
                    // top object, offset table position.
                    stream.Write(new byte[6], 0, 6);
                    stream.WriteByte((byte)offsetSize);
                    stream.WriteByte((byte)refSize);
                    WriteUInt(stream, (ulong)objects.Count, 8);
                    WriteUInt(stream, (ulong)top, 8);
                    WriteUInt(stream, (ulong)tableOffset, 8);
                    return stream.ToArray();
                }
            }

            void WriteObject(Stream stream, int index, int refSize)
            {
                object value = objects[index];
                if (value == null)
                {
                    stream.WriteByte(0x00);
                }
                else if (value is bool)
                {
                    stream.WriteByte((bool)value ? (byte)0x09 : (byte)0x08);
                }
                else if (value is long)
                {
                    WriteInteger(stream, (long)value);
                }
                else if (value is ulong)
                {
                    ulong number = (ulong)value;
                    if (number <= long.MaxValue)
                    {
                        WriteInteger(stream, (long)number);
                    }
                    else
                    {
                        stream.WriteByte(0x14);
                        WriteUInt(stream, 0, 8);
                        WriteUInt(stream, number, 8);
                    }
                }
                else if (value is double)
                {
                    stream.WriteByte(0x23);
                    WriteUInt(stream, unchecked((ulong)BitConverter.DoubleToInt64Bits((double)value)), 8);
                }
                else if (value is DateTime)
                {
                    double seconds = (((DateTime)value).ToUniversalTime() - ReferenceDate).Ticks / (double)TimeSpan.TicksPerSecond;
                    stream.WriteByte(0x33);
                    WriteUInt(stream, unchecked((ulong)BitConverter.DoubleToInt64Bits(seconds)), 8);
                }
                else if (value is byte[])
                {
                    byte[] bytes = (byte[])value;
                    WriteMarker(stream, 0x4, bytes.Length);
                    stream.Write(bytes, 0, bytes.Length);
                }
                else if (value is string)
                {
                    string text = (string)value;
                    bool ascii = true;
                    foreach (char c in text)
                    {
                        if (c > 0x7F)
                        {
                            ascii = false;
                            break;
                        }
                    }
                    byte[] bytes = ascii ? Encoding.ASCII.GetBytes(text) : Encoding.BigEndianUnicode.GetBytes(text);
                    WriteMarker(stream, ascii ? 0x5 : 0x6, text.Length);
                    stream.Write(bytes, 0, bytes.Length);
                }
                else if (value is IDictionary && IsUid((IDictionary)value))
                {
                    ulong id = Convert.ToUInt64(((IDictionary)value)[uidKey]);
                    int size = id <= 0xFF ? 1 : id <= 0xFFFF ? 2 : id <= 0xFFFFFFFF ? 4 : 8;
                    stream.WriteByte((byte)(0x80 | (size - 1)));
                    WriteUInt(stream, id, size);
                }
                else
                {
                    int[] refs = children[index];
                    if (value is IDictionary)
                    {
                        WriteMarker(stream, 0xD, refs.Length / 2);
                    }
                    else
                    {
                        WriteMarker(stream, 0xA, refs.Length);
                    }
                    foreach (int child in refs)
                    {
                        WriteUInt(stream, (ulong)child, refSize);
                    }
                }
            }

            static void WriteInteger(Stream stream, long number)
            {
                if (number < 0 || number > 0xFFFFFFFFL)
                {
                    stream.WriteByte(0x13);
                    WriteUInt(stream, unchecked((ulong)number), 8);
                }
                else if (number <= 0xFF)
                {
                    stream.WriteByte(0x10);
                    WriteUInt(stream, (ulong)number, 1);
                }
                else if (number <= 0xFFFF)
                {
                    stream.WriteByte(0x11);
                    WriteUInt(stream, (ulong)number, 2);
                }
                else
                {
                    stream.WriteByte(0x12);
                    WriteUInt(stream, (ulong)number, 4);
                }
            }

            static void WriteMarker(Stream stream, int type, int count)
            {
                if (count < 0x0F)
                {
                    stream.WriteByte((byte)((type << 4) | count));
                }
                else
                {
                    stream.WriteByte((byte)((type << 4) | 0x0F));
                    WriteInteger(stream, count);
                }
            }

            static void WriteUInt(Stream stream, ulong value, int size)
            {
                for (int shift = (size - 1) * 8; shift >= 0; shift -= 8)
                {
                    stream.WriteByte((byte)(value >> shift));
                }
            }
        }

    }
}
