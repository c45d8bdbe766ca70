using System.ComponentModel;
using System.Xml.Serialization;
using System;

namespace A
{
    /// <summary>
    /// com.apple.contacts.Contact记录数据
    /// </summary>
    internal class ZVV:TVV
    {
        /// <summary>
        /// 名字
        /// </summary>
        [XmlElement("first name")]
        public string firstname;

        /// <summary>
        /// 中间名
        /// </summary>
        [XmlElement("middle name")]
        public string middlename;

        /// <summary>
        /// 姓氏
        /// </summary>
        [XmlElement("last name")]
        public string lastname;

        /// <summary>
        /// 昵称
        /// </summary>
        public string nickname;

        /// <summary>
        /// 头衔称呼
        /// </summary>
        [XmlElement("title")]
        public string prefix;

        /// <summary>
        /// 后缀
        /// </summary>
        public string suffix;

        /// <summary>
        /// 职位
        /// </summary>
        [XmlElement("job title")]
        public string jobtitle;

        /// <summary>
        /// 公司
        /// </summary>
        [XmlElement("company name")]
        public string companyname;

        /// <summary>
        /// 部门
        /// </summary>
        public string department;

        /// <summary>
        /// 姓氏拼音
        /// </summary>
        [XmlElement("last name yomi")]
        public string lastnameyomi;

        /// <summary>
        /// 名字拼音
        /// </summary>
        [XmlElement("first name yomi")]
        public string firstnameyomi;

        /// <summary>
        /// 中间名拼音
        /// </summary>
        [XmlElement("middle name yomi")]
        public string middlenameyomi;

        /// <summary>
        /// 备注
        /// </summary>
        public string notes;

        /// <summary>
        /// 生日
        /// </summary>
        [DefaultValue(typeof(DateTime),"")]
        public DateTime birthday;

        /// <summary>
        /// 公司显示
        /// </summary>
        [XmlElement("display as company")]
        public string displayascompany;

        /// <summary>
        /// 头像
        /// </summary>
        public byte[] image;

        public ZVV()
            : base()
        { }

        /// <summary>
        /// 解析出现在Z所表示的值
        /// </summary>
        /// <param name="key">key</param>
        public override void ParseKey(string key)
        {
            // The whole key must be an integer; "17" gives fm 17, while any non-numeric key sets
            // fm to 0 through the out argument.
            this.fm = int.TryParse(key, out this.fm) ? this.fm : this.fm;
        }

        /// <summary>
        /// 格式化Z的值
        /// </summary>
        /// <returns></returns>
        public override string FormatKey()
        {
            // The invariant culture keeps the key round-trippable through ParseKey, e.g. fm 17
            // formats as "17".
            return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0}", this.fm);
        }
    }
}
