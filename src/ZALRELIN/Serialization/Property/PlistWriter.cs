using System.IO;
using System.Text;

namespace ZALRELIN.Serialization.Property
{
    /// <summary>
    /// Writes one plist document (a dictionary and what it holds) to a stream.
    /// </summary>
    public class PlistWriter
    {
        readonly NSDictionary root;

        public PlistWriter(NSDictionary root)
        {
            this.root = root;
        }

        /// <summary>
        /// Writes the document in format, as NSPropertyList.Save does: encoding is the XML text
        /// encoding (ignored for binary); rewind sets a seekable stream back to where the plist
        /// starts so it can be read at once; closeStream closes it afterwards.
        /// </summary>
        public void Write(Stream stream, PlistFormat format, Encoding encoding, bool rewind, bool closeStream)
        {
            NSPropertyListFormat target = format == PlistFormat.Binary ? NSPropertyListFormat.Binary : NSPropertyListFormat.Xml;
            NSPropertyList.Write(root, stream, target, encoding, rewind, closeStream);
        }
    }
}
