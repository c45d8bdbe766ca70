/*
 * Person fields of a contact record, with XmlElement names for the multi-word fields, keyed by id
 * as "{id}/Person".
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace A
{

    internal class PersonRecord: SyncRecord
    {

        [XmlElement("first name")]
        public string firstname;

        //
        // 摘要:
        //     中间名
        [XmlElement("middle name")]
        public string middlename;

        [XmlElement("last name")]
        public string lastname;

        //
        // 摘要:
        //     maiden 名字
        public string maidenname;

        public string nickname;

        //
        // 摘要:
        //     title
        [XmlElement("title")]
        public string prefix;

        //
        // 摘要:
        //     suffix
        public string suffix;

        //
        // 摘要:
        //     jobtitle
        [XmlElement("job title")]
        public string jobtitle;

        //
        // 摘要:
        //     公司
        [XmlElement("company name")]
        public string companyname;

        public string department;

        [XmlElement("last name yomi")]
        public string lastnameyomi;

        [XmlElement("first name yomi")]
        public string firstnameyomi;

        //
        // 摘要:
        //     中间名发音
        [XmlElement("middle name yomi")]
        public string middlenameyomi;

        public string notes;

        
        [DefaultValue(typeof(DateTime), "")]
        public DateTime birthday;

        [XmlElement("display as company")]
        public string displayascompany;

        public byte[] image;

        public PersonRecord()
        {
            
        }

        /// <summary>
        /// The whole key must be a number: "42" sets id to 42, while the formatted "42/Person"
        /// fails to parse and sets id to 0, because TryParse writes its out argument on failure.
        /// ContactRecord inherits both methods.
        /// </summary>
        public override void ParseKey(string key)
        {
            int.TryParse(key, out id);
        }

        public override string FormatKey()
        {
            // Formats with the invariant culture, so id -5 gives "-5/Person" whatever the current
            // culture.
            return string.Format(NumberFormatInfo.InvariantInfo, "{0}/Person", id);
        }
    }
}
