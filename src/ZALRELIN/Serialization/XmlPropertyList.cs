using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// Reads and writes Apple's XML property list format (the "-//Apple//DTD PLIST 1.0//EN"
    /// document with a plist root element). Values map as in BinaryPropertyList; dates are
    /// written in UTC as "yyyy-MM-ddTHH:mm:ssZ" (whole seconds, as Apple writes them) and read
    /// back as local time.
    /// </summary>
    internal static class XmlPropertyList
    {
        const string PublicId = "-//Apple//DTD PLIST 1.0//EN";
        const string SystemId = "http://www.apple.com/DTDs/PropertyList-1.0.dtd";
        const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";
        const int MaxDepth = 512;

        /// <summary>
        /// Parses an XML plist document. The DTD is not fetched. Anything that is not a plist
        /// throws FormatException.
        /// </summary>
        public static object Read(byte[] data)
        {
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true
            };
            var document = new XmlDocument { XmlResolver = null, PreserveWhitespace = true };
            try
            {
                using (var reader = XmlReader.Create(new MemoryStream(data), settings))
                {
                    document.Load(reader);
                }
            }
            catch (XmlException e)
            {
                throw new FormatException("Not an XML property list: " + e.Message, e);
            }
            return Read(document);
        }

        /// <summary>
        /// Returns the top value of a plist document already loaded: the first element inside
        /// the plist root (a bare value element as root is accepted too).
        /// </summary>
        public static object Read(XmlDocument document)
        {
            XmlElement root = document.DocumentElement;
            if (root == null)
            {
                throw new FormatException("Empty XML property list.");
            }
            if (root.Name == "plist")
            {
                XmlElement top = FirstElement(root);
                if (top == null)
                {
                    throw new FormatException("The plist element holds no value.");
                }
                return ReadValue(top, 0);
            }
            return ReadValue(root, 0);
        }

        static XmlElement FirstElement(XmlNode parent)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement)
                {
                    return (XmlElement)node;
                }
            }
            return null;
        }

        static object ReadValue(XmlElement element, int depth)
        {
            if (depth > MaxDepth)
            {
                throw new FormatException("XML property list nests too deep.");
            }
            string text = element.InnerText;
            switch (element.Name)
            {
                case "string":
                    return text;
                case "integer":
                    return ParseInteger(text.Trim());
                case "real":
                    return ParseReal(text.Trim());
                case "true":
                    return true;
                case "false":
                    return false;
                case "date":
                    DateTime date;
                    if (!DateTime.TryParseExact(text.Trim(), DateFormat, CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date))
                    {
                        throw new FormatException("Bad plist date: " + text);
                    }
                    return date.ToLocalTime();
                case "data":
                    try
                    {
                        return Convert.FromBase64String(text);
                    }
                    catch (FormatException e)
                    {
                        throw new FormatException("Bad plist data: " + e.Message, e);
                    }
                case "array":
                    var array = new NSArray();
                    foreach (XmlNode node in element.ChildNodes)
                    {
                        if (node is XmlElement)
                        {
                            array.Add(ReadValue((XmlElement)node, depth + 1));
                        }
                    }
                    return array;
                case "dict":
                    var dict = new NSDictionary();
                    string key = null;
                    foreach (XmlNode node in element.ChildNodes)
                    {
                        XmlElement child = node as XmlElement;
                        if (child == null)
                        {
                            continue;
                        }
                        if (key == null)
                        {
                            if (child.Name != "key")
                            {
                                throw new FormatException("Expected <key> in <dict>, found <" + child.Name + ">.");
                            }
                            key = child.InnerText;
                        }
                        else
                        {
                            dict[key] = ReadValue(child, depth + 1);
                            key = null;
                        }
                    }
                    if (key != null)
                    {
                        throw new FormatException("Key " + key + " has no value.");
                    }
                    return dict;
            }
            throw new FormatException("Unknown plist element <" + element.Name + ">.");
        }

        static object ParseInteger(string text)
        {
            long signed;
            if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out signed))
            {
                if (signed >= int.MinValue && signed <= int.MaxValue)
                {
                    return (int)signed;
                }
                return signed;
            }
            ulong unsigned;
            if (ulong.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out unsigned))
            {
                return unsigned;
            }
            throw new FormatException("Bad plist integer: " + text);
        }

        static double ParseReal(string text)
        {
            switch (text.ToLowerInvariant())
            {
                case "nan":
                    return double.NaN;
                case "inf":
                case "+inf":
                case "infinity":
                case "+infinity":
                    return double.PositiveInfinity;
                case "-inf":
                case "-infinity":
                    return double.NegativeInfinity;
            }
            double value;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("Bad plist real: " + text);
            }
            return value;
        }

        /// <summary>
        /// Writes a whole plist document to stream, tab-indented with "\n" line ends like Apple's
        /// writer. A null encoding means UTF-8 without a byte-order mark.
        /// </summary>
        public static void Write(object root, Stream stream, Encoding encoding)
        {
            var settings = new XmlWriterSettings
            {
                Encoding = encoding ?? new UTF8Encoding(false),
                Indent = true,
                IndentChars = "\t",
                NewLineChars = "\n",
                CloseOutput = false
            };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                writer.WriteDocType("plist", PublicId, SystemId, null);
                WritePlistElement(writer, root);
                writer.WriteEndDocument();
            }
            // XmlWriter leaves the last line open; Apple's files end with a newline.
            stream.Write(settings.Encoding.GetBytes("\n"), 0, settings.Encoding.GetByteCount("\n"));
        }

        /// <summary>The document as text (UTF-8 declared), for logs and text channels.</summary>
        public static string ToXml(object root)
        {
            using (var stream = new MemoryStream())
            {
                Write(root, stream, new UTF8Encoding(false));
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Replaces the content of document with the plist document for root.
        /// </summary>
        public static void Write(object root, XmlDocument document)
        {
            document.RemoveAll();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "UTF-8", null));
            document.AppendChild(document.CreateDocumentType("plist", PublicId, SystemId, null));
            using (XmlWriter writer = document.CreateNavigator().AppendChild())
            {
                WritePlistElement(writer, root);
            }
        }

        static void WritePlistElement(XmlWriter writer, object root)
        {
            writer.WriteStartElement("plist");
            writer.WriteAttributeString("version", "1.0");
            WriteValue(writer, root, 0);
            writer.WriteEndElement();
        }

        static void WriteValue(XmlWriter writer, object value, int depth)
        {
            if (depth > MaxDepth)
            {
                throw new ArgumentException("Property list nests too deep (does a container contain itself?).");
            }
            value = PropertyListValue.Normalize(value);
            if (value == null)
            {
                throw new ArgumentException("The XML property list format has no null value.");
            }
            if (value is string)
            {
                writer.WriteElementString("string", (string)value);
            }
            else if (value is bool)
            {
                writer.WriteStartElement((bool)value ? "true" : "false");
                writer.WriteEndElement();
            }
            else if (value is long || value is ulong)
            {
                writer.WriteElementString("integer", Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is double)
            {
                writer.WriteElementString("real", FormatReal((double)value));
            }
            else if (value is DateTime)
            {
                writer.WriteElementString("date", ((DateTime)value).ToUniversalTime().ToString(DateFormat, CultureInfo.InvariantCulture));
            }
            else if (value is byte[])
            {
                writer.WriteElementString("data", Convert.ToBase64String((byte[])value));
            }
            else if (value is IDictionary)
            {
                writer.WriteStartElement("dict");
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    if (!(entry.Key is string))
                    {
                        throw new ArgumentException("Property list dictionary keys must be strings.");
                    }
                    writer.WriteElementString("key", (string)entry.Key);
                    WriteValue(writer, entry.Value, depth + 1);
                }
                writer.WriteEndElement();
            }
            else
            {
                writer.WriteStartElement("array");
                foreach (object item in (IList)value)
                {
                    WriteValue(writer, item, depth + 1);
                }
                writer.WriteEndElement();
            }
        }

        static string FormatReal(double value)
        {
            if (double.IsNaN(value)) return "nan";
            if (double.IsPositiveInfinity(value)) return "+infinity";
            if (double.IsNegativeInfinity(value)) return "-infinity";
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
