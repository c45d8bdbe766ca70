/*
 * Defines an XML-serialized bookmark folder record and a bookmark record that extends it with a
 * URL. Both use the folder's key handling: a key is split on '/' and its second part is read as
 * the numeric id. A bookmark can be built from a folder record by copying the folder's type,
 * parent, name and id.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;
using System.Globalization;
using ZALRELIN.Device.IOS.Contacts;

namespace ZALRELIN.Device.IOS
{
    [Obfuscation]
    class BookmarkFolderRecord : EntityRecord
    {
        [XmlElement("name")]
        [Obfuscation]
        public string name;

        [XmlElement("parent")]
        [Obfuscation]
        public string[] parentuids;

        [XmlElement("position")]
        [Obfuscation]
        public int position;

        [XmlIgnore]
        [Obfuscation]
        BookmarkType bookmarktype;

        public BookmarkFolderRecord()
        {
        }

        public override void ParseKey(string key)
        {
            // For key "x/12" the tokens are ["x","12"] and id becomes 12. A key with no '/' leaves
            // id unchanged, and a second part that does not parse sets id to 0.
            string[] tokens = key.Split('/');
            if (tokens.Length > 1)
                Int32.TryParse(tokens[1], out id);
        }

        public override string FormatKey()
        {
            return String.Format(NumberFormatInfo.InvariantInfo, "{0}", this.id);
        }

        [XmlIgnore]
        [Obfuscation]
        public string parentuid
        {
            get
            {
                // When no parent is stored, each read returns a new random GUID, so two reads can
                // differ.
                if (parentuids != null && parentuids.Length > 0)
                    return parentuids[0];
                return Guid.NewGuid().ToString();
            }
            set
            {
                parentuids = new string[1];
                parentuids[0] = value;
            }
        }

        [XmlIgnore]
        [Obfuscation]
        public BookmarkType Type
        {
            get
            {
                return bookmarktype;
            }
            set
            {
                bookmarktype = value;
            }
        }
    }

    [Obfuscation]
    class BookmarkRecord : BookmarkFolderRecord
    {
        [XmlElement("url")]
        [Obfuscation]
        public string url;

        public BookmarkRecord()
        { }

        public BookmarkRecord(BookmarkFolderRecord folderRecord)
        {
            this.Type = folderRecord.Type;
            // Copies the parent only when the folder has one, because reading parentuid otherwise
            // yields a fresh random GUID. Position is not copied and keeps its default.
            if (folderRecord.parentuids != null && folderRecord.parentuids.Length > 0)
                this.parentuid = folderRecord.parentuid;
            this.name = folderRecord.name;
            this.url = String.Empty;
            this.id = folderRecord.Id;
        }
    }
}//EOF Namespace
