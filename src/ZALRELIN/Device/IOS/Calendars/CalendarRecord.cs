/*
 * Describes a calendar as an XML-serialized entity record whose key has the form "2/<id>".
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using System.Globalization;
using ZALRELIN.Device.IOS.Contacts;

namespace ZALRELIN.Device.IOS.Calendars
{
    [Obfuscation]
    class CalendarRecord : EntityRecord
    {
        [XmlElement("colorComponents")]
        [Obfuscation]
        public int[] colorComponents;

        [XmlElement("readonly")]
        [Obfuscation]
        public int read_only;

        [XmlElement("title")]
        [Obfuscation]
        public string title;

        /// <summary>
        /// New records start with "4" unless deserialization supplies another value.
        /// </summary>
        [XmlElement("supported_entity_types")]
        [Obfuscation]
        public string supported_entity_types = "4";

        public CalendarRecord()
        {
        }

        public override void ParseKey(string key)
        {
            string[] tokens = key.Split('/');
            // Only the second '/'-separated token is read, so "2/5" gives id 5. A key without '/'
            // leaves id unchanged.
            if (tokens.Length > 1)
                Int32.TryParse(tokens[1], out id);
        }

        public override string FormatKey()
        {
            return String.Format(NumberFormatInfo.InvariantInfo, "2/{0}", id);
        }
    }
}//EOF Namespace
