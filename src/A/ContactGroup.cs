/*
 * Contact group record with a name and member list, tagged with the group entity name and keyed
 * "Group/{id}".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace A
{
    internal class ContactGroup : SyncRecord
    {
        public string name;

        [XmlIgnore]
        public string groupId;
        public List<string> members = new List<string>();

        [XmlIgnore]
        public string accountName;

        [XmlIgnore]
        public string sourceId;

        public ContactGroup()
        {
            EntityName = RecordEntities.GroupEntity;
        }

        public override void ParseKey(string key)
        {
            string[] array = key.Split('/');
            // For "Group/42" id becomes 42. A non-numeric second part sets id to 0, because
            // TryParse writes its out argument even on failure, while a key without a slash leaves
            // id unchanged.
            if (array.Length > 1 && int.TryParse(array[1], out id))
            {
            }
        }

        public override string FormatKey()
        {
            return string.Format(NumberFormatInfo.InvariantInfo, "Group/{0}", id);
        }
    }
}
