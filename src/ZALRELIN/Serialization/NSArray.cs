using System.Collections;
using System.IO;
using System.Xml;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// A plist array: an ArrayList of plist values (string, integer, double, bool, DateTime,
    /// byte[], NSArray, NSDictionary).
    /// </summary>
    public class NSArray : ArrayList
    {
        public NSArray()
        {
        }

        internal NSArray(int capacity)
            : base(capacity)
        {
        }

        /// <summary>An array of the given values, in order (e.g. a message's fields).</summary>
        public NSArray(ICollection values)
            : base(values)
        {
        }

        /// <summary>
        /// The array held by an XML plist document already loaded. A document whose top value is
        /// not an array throws FormatException.
        /// </summary>
        public NSArray(XmlDocument document)
        {
            NSArray array = XmlPropertyList.Read(document) as NSArray;
            if (array == null)
            {
                throw new System.FormatException("The property list does not hold an array.");
            }
            AddRange(array);
        }

        /// <summary>Replaces the content of document with this array as an XML plist.</summary>
        public void SaveAsPlist(XmlDocument document)
        {
            XmlPropertyList.Write(this, document);
        }

        /// <summary>Writes the array as an XML plist.</summary>
        public void Save(Stream stream)
        {
            NSPropertyList.Write(this, stream, NSPropertyListFormat.Xml, null, false, false);
        }

        /// <summary>The array as an XML plist document (for logs).</summary>
        public override string ToString()
        {
            return XmlPropertyList.ToXml(this);
        }
    }
}
