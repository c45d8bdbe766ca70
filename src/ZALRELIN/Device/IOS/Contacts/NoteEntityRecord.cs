/*
 * XML-serializable note record with author, content, content type, dates and subject, whose key is
 * stored as "Note/{id}".
 */
using System;
using System.Xml.Serialization;
using System.Globalization;
using ZALRELIN.Device.IOS.Contacts;
namespace ZALRELIN.Device.IOS
{
    [global::System.Reflection.Obfuscation]
    class NoteEntityRecord : EntityRecord
    {
        [XmlElement("author")]
        [global::System.Reflection.Obfuscation]
        public string Author;
        [XmlElement("content")]
        [global::System.Reflection.Obfuscation]
        public string Content;
        [XmlElement("contentType")]
        [global::System.Reflection.Obfuscation]
        public string contentType;
        [XmlElement("dateCreated")]
        [global::System.Reflection.Obfuscation]
        public DateTime CreateTime;
        [XmlElement("dateModified")]
        [global::System.Reflection.Obfuscation]
        public DateTime ModifiedTime;
        [XmlElement("subject")]
        [global::System.Reflection.Obfuscation]
        public string Title;

        public NoteEntityRecord()
        {
        }

        /// <summary>
        /// Splits the key on '/' and parses the second segment into id, so "Note/42" gives 42. A
        /// null, empty or slash-free key leaves id unchanged. A non-numeric second segment sets id
        /// to 0, because int.TryParse zeroes its out value when it fails.
        /// </summary>
        public override void ParseKey(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                string[] parts = key.Split('/');
                if (parts.Length > 1)
                {
                    int.TryParse(parts[1], out id);
                }
            }
        }

        /// <summary>
        /// Writes id with invariant number formatting, so the key text does not depend on the
        /// current culture and ParseKey can read it back.
        /// </summary>
        public override string FormatKey()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, "Note/{0}", id);
        }
    }

}
