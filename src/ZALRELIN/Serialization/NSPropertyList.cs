using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// A property list document: one top value (a dictionary, an array or a scalar) that can be
    /// read from and saved to either plist format. Reading finds the format from the data itself
    /// (a binary plist starts with "bplist"); saving without a format writes XML.
    /// </summary>
    public class NSPropertyList
    {
        /// <summary>
        /// The key of the one-entry dictionaries that stand for keyed-archiver object references
        /// (UIDs) in GetNSArray and MakeNSKeyedArchiver, e.g. { "NS.size" = 3 } refers to $objects[3].
        /// </summary>
        internal const string KeyedArchiveUidKey = "NS.size";

        /// <summary>
        /// The key CoreFoundation uses for UIDs in XML plists; binary UIDs read elsewhere take it.
        /// </summary>
        internal const string UidKey = "CF$UID";

        object content;

        /// <summary>A document holding an empty dictionary.</summary>
        public NSPropertyList()
            : this(new NSDictionary())
        {
        }

        public NSPropertyList(NSDictionary dict)
        {
            content = dict;
        }

        public NSPropertyList(NSArray array)
        {
            content = array;
        }

        NSPropertyList(object content)
        {
            this.content = content;
        }

        /// <summary>The kind of the top value.</summary>
        public NSDataType ContectType
        {
            get { return TypeOf(content); }
        }

        /// <summary>The top value as an array, or null when it is not one.</summary>
        public NSArray ContentArray
        {
            get { return content as NSArray; }
        }

        /// <summary>The top value as a dictionary, or null when it is not one.</summary>
        public NSDictionary ContentDict
        {
            get { return content as NSDictionary; }
        }

        public object ContentObject
        {
            get { return content; }
        }

        /// <summary>
        /// Parses a plist in either format. Null or empty data gives null; malformed data throws
        /// FormatException.
        /// </summary>
        public static NSPropertyList FromData(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            return new NSPropertyList(Parse(data, UidKey));
        }

        /// <summary>Reads the rest of stream as a plist in either format.</summary>
        public static NSPropertyList FromStream(Stream stream)
        {
            return FromData(ReadAll(stream));
        }

        /// <summary>
        /// Parses an NSKeyedArchiver plist (such as the "file" blob of a backup's Manifest.db)
        /// keeping its object references as { "NS.size" = index } dictionaries, the form
        /// MakeNSKeyedArchiver writes back as references. Null or empty data gives null.
        /// </summary>
        public static NSPropertyList GetNSArray(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            return new NSPropertyList(Parse(data, KeyedArchiveUidKey));
        }

        /// <summary>
        /// Writes an NSKeyedArchiver plist in binary form: every one-entry dictionary
        /// { "NS.size" = integer } becomes an object reference (UID) to that index of $objects.
        /// </summary>
        public static byte[] MakeNSKeyedArchiver(NSDictionary archive)
        {
            return BinaryPropertyList.Write(archive, KeyedArchiveUidKey);
        }

        public static byte[] MakeNSKeyedArchiver(NSPropertyList archive)
        {
            return BinaryPropertyList.Write(archive.content, KeyedArchiveUidKey);
        }

        /// <summary>
        /// Formats a time the way NSDate describes itself, e.g. "2024-05-01 10:00:00 +0800": local
        /// (or unspecified) times carry the local offset, UTC times +0000. MobileSync uses it for
        /// the host anchor.
        /// </summary>
        public static string DateTimeToString(DateTime time)
        {
            TimeSpan offset = time.Kind == DateTimeKind.Utc ? TimeSpan.Zero : TimeZone.CurrentTimeZone.GetUtcOffset(time);
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1}{2:hhmm}",
                time, offset < TimeSpan.Zero ? "-" : "+", offset.Duration());
        }

        /// <summary>Writes the document as XML.</summary>
        public void Save(Stream stream)
        {
            Save(stream, NSPropertyListFormat.Xml);
        }

        public void Save(Stream stream, NSPropertyListFormat format)
        {
            Write(content, stream, format, null, false, false);
        }

        /// <summary>
        /// Writes the document in format. encoding is the XML text encoding (ignored for binary).
        /// When rewind is true and the stream can seek, the position is set back to where the
        /// plist starts, so a memory stream can be handed straight to a reader (an upload);
        /// closeStream closes the stream afterwards.
        /// </summary>
        public void Save(Stream stream, NSPropertyListFormat format, Encoding encoding, bool rewind, bool closeStream)
        {
            Write(content, stream, format, encoding, rewind, closeStream);
        }

        /// <summary>Creates (or overwrites) the file at path with the document.</summary>
        public void Save(string path, NSPropertyListFormat format)
        {
            Write(content, path, format);
        }

        /// <summary>The document as XML text.</summary>
        public override string ToString()
        {
            return XmlPropertyList.ToXml(content);
        }

        internal static NSDataType TypeOf(object value)
        {
            if (value == null) return NSDataType.None;
            if (value is string) return NSDataType.String;
            if (value is bool) return NSDataType.Boolean;
            if (value is DateTime) return NSDataType.Date;
            if (value is byte[]) return NSDataType.Data;
            if (value is IDictionary) return NSDataType.Dict;
            if (value is IList) return NSDataType.Array;
            if (value is double || value is float || value is decimal) return NSDataType.Real;
            return NSDataType.Integer;
        }

        /// <summary>Parses either format, chosen by the "bplist" signature.</summary>
        internal static object Parse(byte[] data, string uidKey)
        {
            return BinaryPropertyList.IsBinary(data) ? BinaryPropertyList.Read(data, uidKey) : XmlPropertyList.Read(data);
        }

        /// <summary>
        /// Parses data that must be in format; data in the other format throws FormatException.
        /// </summary>
        internal static object Parse(byte[] data, NSPropertyListFormat format)
        {
            bool binary = BinaryPropertyList.IsBinary(data);
            if (binary != (format == NSPropertyListFormat.Binary))
            {
                throw new FormatException(string.Format("The data is not a {0} property list.", format));
            }
            return Parse(data, UidKey);
        }

        internal static byte[] ReadAll(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        internal static byte[] ToBytes(object root, NSPropertyListFormat format)
        {
            if (format == NSPropertyListFormat.Binary)
            {
                return BinaryPropertyList.Write(root, UidKey);
            }
            using (var stream = new MemoryStream())
            {
                XmlPropertyList.Write(root, stream, null);
                return stream.ToArray();
            }
        }

        internal static void Write(object root, Stream stream, NSPropertyListFormat format, Encoding encoding, bool rewind, bool closeStream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            long start = stream.CanSeek ? stream.Position : 0;
            if (format == NSPropertyListFormat.Binary)
            {
                byte[] bytes = BinaryPropertyList.Write(root, UidKey);
                stream.Write(bytes, 0, bytes.Length);
            }
            else
            {
                XmlPropertyList.Write(root, stream, encoding);
            }
            stream.Flush();
            if (closeStream)
            {
                stream.Close();
            }
            else if (rewind && stream.CanSeek)
            {
                stream.Position = start;
            }
        }

        internal static void Write(object root, string path, NSPropertyListFormat format)
        {
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                Write(root, stream, format, null, false, false);
            }
        }
    }
}
