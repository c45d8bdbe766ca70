/*
 * Group record data: a name and member list serialized as XML. Its record key has the form
 * "I/{index}", which ParseKey and FormatKey convert to and from the inherited index fm.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace A
{
    /// <summary>
    /// com.apple.contacts.Group记录数据
    /// </summary>
    internal class HVV : TVV
    {
        /// <summary>
        /// 组名
        /// </summary>
        public string name;

        /// <summary>
        /// 成员
        /// </summary>
        public List<string> members = new List<string>();

        [XmlIgnore]
        public string I;

        [XmlIgnore]
        public string Z;

        [XmlIgnore]
        public string DL;

        /// <summary>
        /// 构造函数
        /// </summary>
        public HVV() : base()
        {
            // Going through the EntityName setter keeps the record type paired with the group
            // name.
            EntityName = AVV.DL;
        }

        public override void ParseKey(string key)
        {
            string[] seg = key.Split('/');
            // A key with no slash leaves fm unchanged. For "I/42", fm becomes 42, while a
            // non-numeric second segment makes TryParse write 0.
            if (seg.Length > 1)
            {
                this.fm = int.TryParse(seg[1], out this.fm) ? this.fm : this.fm;
            }
        }

        public override string FormatKey()
        {
            return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "I/{0}", this.fm);
        }

    }
}
