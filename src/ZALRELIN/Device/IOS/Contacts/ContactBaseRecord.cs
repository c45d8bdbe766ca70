/*
 * Holds one contact's person fields as public fields, many of them mapped to spaced XML element
 * names. It ties the inherited Key to a plain integer id.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Reflection;
using ZALRELIN.Device;
using System.Globalization;

namespace ZALRELIN.Device.IOS.Contacts
{
    class ContactBaseRecord : EntityRecord
    {
        [Obfuscation]
        [XmlElement("first name")]
        public string firstname;
        [Obfuscation]
        [XmlElement("middle name")]
        public string middlename;
        [Obfuscation]
        [XmlElement("last name")]
        public string lastname;
        [Obfuscation]
        public string maidenname;
        [Obfuscation]
        public string nickname;        
        [XmlElement("title")]
        [Obfuscation]
        public string prefix;
        [Obfuscation]
        public string suffix;
        [Obfuscation]
        [XmlElement("job title")]
        public string jobtitle;
        [Obfuscation]
        [XmlElement("company name")]
        public string companyname;
        [Obfuscation]
        public string department;
        [Obfuscation]
        [XmlElement("last name yomi")]
        public string lastnameyomi;
        [Obfuscation]
        [XmlElement("first name yomi")]
        public string firstnameyomi;
        [Obfuscation]
        [XmlElement("middle name yomi")]
        public string middlenameyomi;
        [Obfuscation]
        public string notes;
        [Obfuscation]
        [DefaultValue(typeof(DateTime), "")]
        public DateTime birthday;
        [Obfuscation]
        [XmlElement("display as company")]
        public string displayascompany;
        [Obfuscation]
        public byte[] image;

        /// <summary>
        /// The whole key must be an integer. "42" sets id to 42, while a non-numeric key makes
        /// int.TryParse set id to 0. A null or empty key leaves id as it was.
        /// </summary>
        public override void ParseKey(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                int.TryParse(key, out id);
            }
        }

        /// <summary>
        /// Returns the id alone, formatted with the invariant culture so the digits never take a
        /// local form. EntityRecord.Key falls back to this when no key text is stored.
        /// </summary>
        public override string FormatKey()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}", id);
        }
    }
}
