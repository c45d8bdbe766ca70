using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace A
{
    /// <summary>
    /// com.apple.contacts.Contact记录数据
    /// </summary>
    internal class WOV : ZVV
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public WOV() : base()
        {
            EntityName = AVV.fh;
        }

        public string BL { get { return IMP.Z(I, this.firstname, this.middlename, this.lastname, this.prefix, this.suffix, true, default(RMP)); } set { I = value; } }

        [XmlIgnore]
        public string I;

        [XmlIgnore]
        public string Z;

        [XmlIgnore]
        public string DL;

        [XmlIgnore]
        public int fq;

        [XmlIgnore]
        public string LL;

        [XmlIgnore]
        public string WL;

        [XmlIgnore]
        public DateTime fr;

        [XmlIgnore]
        public DateTime fs;

        [XmlIgnore]
        public bool ft;

        public class GVV : TVV
        {
            [XmlIgnore]
            public string I;

            [XmlIgnore]
            public int fu;

            public string[] contact;

            public override void ParseKey(string key)
            {
                string[] seg = key.Split('/');
                if (seg.Length == 3)
                {
                    int.TryParse(seg[0], out this.fu);
                    this.I = seg[1];
                    int.TryParse(seg[2], out this.fm);
                }
            }

            public override string FormatKey()
            {
                return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0}/{1}/{2}", this.fu, this.I, this.fm);
            }
        }

        public class YVV : WOV.GVV
        {
            [XmlIgnore]
            public int I;
        }

        public class EVV : WOV.GVV
        {
            public string value;
        }

        public class KVV : WOV.GVV
        {
            public string type;

            public string label;

            /// <summary>
            /// 类型(备用).
            /// </summary>
            [XmlIgnore]
            public string I;

            public override void QL(object I)
            {
                this.contact = new[] { base.I };
                int intType;
                QOV newType;
                // The type string may be a QOV number or a label matched without regard to case.
                // For example, "Mobile" gives QOV.PL, which is standard, so type becomes "mobile"
                // and label gets BHV.I.
                if (int.TryParse(this.I, out intType))
                {
                    newType = (QOV)intType;
                }
                else
                {
                    newType = VOV.I(this.I, true);
                }

                if (newType != QOV.I)
                {
                    if (VOV.I(newType))
                    {
                        label = BHV.I;
                        type = VOV.DL(newType);
                    }
                    else
                    {
                        // Known but non-standard types keep type "home" and store the incoming
                        // string as label. For example, "ext" gives type "home" and label "ext",
                        // and a numeric string is kept as its digits.
                        type = VOV.DL(QOV.Z);
                        if (!string.Equals(type, this.I, StringComparison.CurrentCultureIgnoreCase))
                        {
                            label = this.I;
                        }
                        else
                        {
                            label = VOV.DL(newType);
                        }
                    }
                }
                else
                {
                    type = VOV.DL(QOV.Z);
                    if (!string.Equals(type, this.I, StringComparison.CurrentCultureIgnoreCase))
                    {
                        label = this.I;
                    }
                    else
                    {
                        label = BHV.I;
                    }
                }
            }

            public override void OnDeserialization(object sender)
            {
                if (!string.IsNullOrEmpty(this.type))
                {
                    try
                    {
                        QOV rawType = VOV.I(this.type);
                        // 如果不能从编码得到类型
                        if (rawType == QOV.I)
                        {
                            // 如果存在自定义的标签
                            if (!string.IsNullOrEmpty(this.label))
                            {
                                // 从自定义的标签中获取类型.
                                rawType = VOV.I(this.label);
                            }
                        }

                        if (rawType == QOV.I && string.IsNullOrEmpty(label))
                        {
                            this.I = ((int)rawType).ToString();
                        }
                        else
                        {
                            if (rawType != QOV.I)
                            {
                                this.I = ((int)rawType).ToString();
                            }
                            else
                            {
                                this.I = string.IsNullOrEmpty(label) ? ((int)rawType).ToString() : label;
                            }
                        }
                    }
                    catch
                    {
                        // Any exception during the conversion falls back to the raw label.
                        this.I = this.label;
                    }
                }
            }
        }

        public class FVV : WOV.KVV
        {
            public string value;

            [XmlIgnore]
            public int I;
        }

        public class CVV : WOV.KVV
        {
            /// <summary>
            /// 终端用户名
            /// </summary>
            public string user;

            /// <summary>
            /// 服务名
            /// </summary>
            public string service;

            [XmlIgnore]
            public int I;

            /// <summary>
            /// Here base.I is KVV's type string, and the cast is needed to reach GVV's key segment,
            /// because both are hidden by this class's int I.
            /// </summary>
            public override void QL(object I)
            {
                this.contact = new[] { ((WOV.GVV)this).I };
                int intType;
                QOV newType;
                // The type string, parsed as a number or as an exact BOV label, is tried first and
                // the service field second; the QOV.I branch runs only if both are unknown.
                if (int.TryParse(base.I, out intType))
                {
                    newType = (QOV)intType;
                }
                else
                {
                    newType = BOV.LL(base.I);
                }

                if (newType == QOV.I)
                {
                    newType = BOV.LL(service);
                }

                switch (newType)
                {
                    // Generic types clear service and label to BHV.I and store "home", "work" or
                    // "other" as type, so a type string "work" ends as type "work".
                    case QOV.Z:
                    case QOV.DL:
                    case QOV.LL:
                        type = VOV.DL(newType);
                        service = BHV.I;
                        label = BHV.I;
                        break;
                    case QOV.I:
                        // An unknown string such as "custom" becomes the label and, when no
                        // service is set, the service too, with type "home".
                        this.label = base.I;
                        if (!string.IsNullOrEmpty(base.I) && string.IsNullOrEmpty(service))
                        {
                            service = base.I;
                        }
                        this.type = VOV.DL(QOV.Z);
                        break;
                    case QOV.JL:
                        this.label = VOV.DL(newType);
                        this.type = VOV.DL(QOV.Z);
                        break;
                    default:
                        // A specific service keeps any existing type, otherwise uses the home
                        // label. Its service name comes from BOV.Z, which is null for types that
                        // have a label but no service name, such as QOV.LW.
                        if (string.IsNullOrEmpty(type))
                        {
                            type = BOV.WL(QOV.Z);
                        }
                        service = BOV.Z(newType);
                        label = base.I;
                        break;
                }
            }

            public override void OnDeserialization(object sender)
            {
                if (!string.IsNullOrEmpty(this.type))
                {
                    try
                    {
                        // Service is consulted first, then label, then type. A service name is
                        // matched through BOV.I, while label and type use exact BOV labels, and
                        // only the label path also fills in a missing service. For example, type
                        // "work" with no service or label stores the number of QOV.DL in the type
                        // string.
                        var rawType = QOV.Z;

                        if (!string.IsNullOrEmpty(service))
                        {
                            rawType = BOV.I(service);
                        }
                        else if (!string.IsNullOrEmpty(this.label))
                        {
                            rawType = BOV.LL(this.label);
                            if (rawType != QOV.I)
                            {
                                service = BOV.Z(rawType);
                            }
                        }
                        else
                        {
                            rawType = BOV.LL(type);
                        }

                        if (rawType != QOV.I)
                        {
                            base.I = ((int)rawType).ToString();
                        }
                        else
                        {
                            base.I = string.IsNullOrEmpty(label) ? ((int)rawType).ToString() : label;
                        }
                    }
                    catch
                    {
                        base.I = this.label;
                    }
                }
            }
        }

        /// <summary>
        /// com.apple.contacts.URL记录数据
        /// </summary>
        public class UVV : WOV.KVV
        {
            /// <summary>
            /// AVV maps the contact Date record type to this class, so value carries that record's
            /// date.
            /// </summary>
            [DefaultValue(typeof(DateTime),"")]
            public DateTime value;
        }

        /// <summary>
        /// com.apple.contacts.Street Address记录数据
        /// </summary>
        public class DOV:WOV.KVV
        {
            /// <summary>
            /// 完整地址
            /// </summary>
            public string address;

            /// <summary>
            /// 国家
            /// </summary>
            public string country;

            /// <summary>
            /// 省份
            /// </summary>
            public string state;

            /// <summary>
            /// 城市
            /// </summary>
            public string city;

            /// <summary>
            /// 街道
            /// </summary>
            public string street;

            /// <summary>
            /// 邮政编码
            /// </summary>
            [XmlElement("postal code")]
            public string postcode;

            [XmlIgnore]
            public string I;

            [XmlIgnore]
            public string Z;
        }

        public class LOV : WOV.KVV
        {
            [XmlIgnore]
            public string I;

            [XmlIgnore]
            public string Z;

            [XmlIgnore]
            public string DL;

            [XmlIgnore]
            public string LL;

            [XmlIgnore]
            public string WL;

            [XmlIgnore]
            public string QL;

            [XmlIgnore]
            public string BL;

            public LOV()
                : base()
            {
                // Replaces the index already drawn by TVV's constructor with a second random value
                // seeded from another GUID.
                this.fm = new Random(Guid.NewGuid().GetHashCode()).Next();
            }
        }
    }

}
