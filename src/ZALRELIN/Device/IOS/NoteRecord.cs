/*
 * Represents a note as an XML-serialized entity record with an author, content, content type,
 * creation and modification times and a subject, keyed as "Note/<id>".
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;
using ZALRELIN.Device.IOS.Contacts;

namespace ZALRELIN.Device.IOS
{
    [Obfuscation]
    class NoteRecord : EntityRecord
    {
        [XmlElement("author")]
        [Obfuscation]
        public string Author;

        [XmlElement("content")]
        [Obfuscation]
        public string Content;

        [XmlElement("contentType")]
        [Obfuscation]
        public string contentType;

        [XmlElement("dateCreated")]
        [Obfuscation]
        public DateTime CreateTime;

        [XmlElement("dateModified")]
        [Obfuscation]
        public DateTime ModifiedTime;

        /// <summary>
        /// The XML element is "subject" although the field is named Title.
        /// </summary>
        [XmlElement("subject")]
        [Obfuscation]
        public string Title;

        public NoteRecord()
        {
        }

        public override void ParseKey(string key)
        {
            string[] tokens = key.Split('/');
            // FormatKey's "Note/3" splits into ["Note","3"], which gives id 3. A key without '/'
            // leaves id unchanged.
            if (tokens.Length > 1)
                Int32.TryParse(tokens[1], out this.id);
        }

        public override string FormatKey()
        {
            return String.Format(NumberFormatInfo.InvariantInfo, "Note/{0}", this.id);
        }
    }
}//EOF Namespace ZALRELIN.Device.IOS
