/*
 * Record for a contact group, with a name and a member list, whose key takes the form
 * "Group/<id>". The constructor sets the entity name, and through it the entity type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;
using ZALRELIN.Device;
using System.Globalization;

namespace ZALRELIN.Device.IOS.Contacts
{
    class GroupRecord : EntityRecord
    {
        [Obfuscation]
        public string name;
        [XmlIgnore]
        public string note;
        [Obfuscation]
        public List<string> members = new List<string>();
        [XmlIgnore]
        public string accountname;
        [XmlIgnore]
        public string accounttype;

        public GroupRecord()
        {
            EntityName = "com.apple.contacts.Group";
        }

        /// <summary>
        /// "Group/17" gives id 17. A key with no "/" leaves id unchanged, and a non-numeric second
        /// part sets it to 0.
        /// </summary>
        public override void ParseKey(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                string[] arr = key.Split('/');

                if (arr.Length > 1)
                {                    
                    int.TryParse(arr[1], out id);
                }
            }
        }

        public override string FormatKey()
        {
            return string.Format(CultureInfo.InvariantCulture, "Group/{0}", id);
        }
    }
}
