/*
 * Contact record and its detail records for sync. ContactRecord adds display, sorting, group,
 * account and timestamp fields, all marked XmlIgnore, to the person fields and tags itself with
 * the contact entity name. The nested ContactProperty types are detail records keyed
 * "index/contact/id". LabeledProperty and MessagingAccount keep one in-memory typeLabel, either a
 * UPF code as a decimal string or free text. DB translates it into the type, label and service
 * fields, and OnDeserialization turns those back into typeLabel, using ContactLabels and
 * InstantMessageLabels.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace A
{
    internal class ContactRecord : PersonRecord
    {
     [XmlIgnore]
        public string displayName;

        [XmlIgnore]
        public string sortName;

        [XmlIgnore]
        public string groupName;

        [XmlIgnore]
        public int groupId;

        [XmlIgnore]
        public string accountName;

        [XmlIgnore]
        public string sourceName;

        [XmlIgnore]
        public DateTime createdTime;

        [XmlIgnore]
        public DateTime modifiedTime;

        [XmlIgnore]
        public bool isModified;

        public ContactRecord()
        {
            // Going through EntityName also sets the inherited kind to the matching EntityKind,
            // via SyncRecord's setter.
            this.EntityName = RecordEntities.ContactEntity;
        }

        //
        // 摘要:
        //     全名
        public string EB
        {
            // Reading passes displayName and every name part to ETB.Z. Writing stores only
            // displayName, so the other name parts still feed later reads.
            get
            {
                return ETB.Z(displayName, firstname, middlename, lastname, prefix, suffix,true, NAI.I);
            }
            set
            {
                displayName = value;
            }
        }
        /// <summary>
        /// A detail record that points back at its contact through contactKey; DB in the labeled
        /// subclasses copies contactKey into the contact array.
        /// </summary>
        public class ContactProperty : SyncRecord
        {
            [XmlIgnore]
            public string contactKey;

            [XmlIgnore]
            public int recordIndex;

            public string[] contact;

            public ContactProperty()
            {
            }

            public override void ParseKey(string key)
            {
                string[] array = key.Split('/');
                // Only keys with exactly three parts are read. Anything else, including a key
                // whose contactKey itself contains "/", leaves all three fields unchanged. A
                // non-numeric index or id part sets that field to 0.
                if (array.Length == 3)
                {
                    int.TryParse(array[0], out recordIndex);
                    contactKey = array[1];
                    int.TryParse(array[2], out id);
                }
            }

            public override string FormatKey()
            {
                // The key is formatted as "index/contact/id", for example "3/ABC/17", the form
                // that ParseKey reads.
                return string.Format(NumberFormatInfo.InvariantInfo, "{0}/{1}/{2}", recordIndex, contactKey, id);
            }
        }

        public class IndexedProperty : ContactProperty
        {
            [XmlIgnore]
            public int index;

            public IndexedProperty()
            {
                
            }
        }

        public class ValueProperty : ContactProperty
        {
            public string value;

            public ValueProperty()
            {
                
            }
        }

        public class LabeledProperty : ContactProperty
        {
            //
            // 摘要:
            //     类型
            public string type;

            public string label;

            [XmlIgnore]
            public string typeLabel;

            public LabeledProperty()
            {
                
            }

            /// <summary>
            /// Turns typeLabel into type and label. A numeric typeLabel is cast straight to a code,
            /// and anything else is matched case-insensitively against the ContactLabels texts. A
            /// null typeLabel ends up as UPF.I.
            /// </summary>
            public override void DB(object context)
            {
                contact = new string[1] { contactKey };
                int result;
                UPF labelType;
                if (int.TryParse(this.typeLabel, out result))
                {
                    labelType = (UPF)result;
                }
                else
                {
                    labelType = ContactLabels.GetLabelType(this.typeLabel, true);
                }

                if (labelType != UPF.I)
                {
                    // A known code is written as its own text in type with no label, so the number
                    // for UPF.QC sets type to UPF.QC's text.
                    if (ContactLabels.IsKnownLabel(labelType))
                    {
                        label = null;
                        type = ContactLabels.GetLabelText(labelType);
                        return;
                    }

                    // A code outside the known set, such as the custom UPF.GB, gets the UPF.Z text
                    // as type and its own text as label, "QQ" for UPF.GB. A number found in
                    // neither table gets the UPF.Z text in both fields.
                    type = ContactLabels.GetLabelText(UPF.Z);
                    if (!string.Equals(type, this.typeLabel, StringComparison.CurrentCultureIgnoreCase))
                    {
                        label = ContactLabels.GetLabelText(labelType);
                    }
                    else {
                        label = ContactLabels.GetLabelText(labelType);
                    }
                    return;
                }

                // Unmatched text, for example "Home Office", becomes label, with the UPF.Z text as
                // type. A typeLabel equal to that text, ignoring case under the current culture,
                // leaves label null. A number whose cast is UPF.I also lands here and keeps its
                // digits as label.
                type = ContactLabels.GetLabelText(UPF.Z);
                if (!string.Equals(type, this.typeLabel, StringComparison.CurrentCultureIgnoreCase))
                {
                    label = this.typeLabel;
                }
                else
                {
                    label = null;
                }
            }

            /// <summary>
            /// Rebuilds typeLabel from type and label only when type is non-empty; otherwise
            /// typeLabel keeps its value.
            /// </summary>
            public override void OnDeserialization(object sender)
            {
                if (!string.IsNullOrEmpty(type))
                {
                    // Lookups here are exact and case-sensitive, unlike in DB. A type text shared
                    // by several codes resolves to the single code that the reverse map holds for
                    // it.
                    try
                    {
                        //根据名字
                        UPF labelType = ContactLabels.GetLabelType(type);
                        if (labelType == UPF.I)
                        {
                            if (!string.IsNullOrEmpty(label))
                            {
                                labelType = ContactLabels.GetLabelType(label);
                            }
                        }

                        // A matched code is stored as its decimal string, which DB parses back as
                        // a number. An unmatched custom label is kept as raw text. With no match
                        // and no label, the decimal of UPF.I is stored.
                        if (labelType == UPF.I && string.IsNullOrEmpty(label))
                        {
                            this.typeLabel = ((int)labelType).ToString();
                        }
                        else
                        {
                            if (labelType != UPF.I)
                            {
                                this.typeLabel = ((int)labelType).ToString();
                            }
                            else if (string.IsNullOrEmpty(label))
                            {
                                this.typeLabel = ((int)labelType).ToString();
                            }
                            else
                            {
                                this.typeLabel = label;
                            }
                        }
                    }
                    catch
                    {
                        this.typeLabel = label;
                    }






                }
            }
        }

        public class LabeledValue : LabeledProperty
        {
            public string value;

            [XmlIgnore]
            public int valueIndex;

            public LabeledValue()
            {
                
            }
        }

        public class MessagingAccount : LabeledProperty
        {
            public string user;

            public string service;

            [XmlIgnore]
            public int serviceIndex;

            public MessagingAccount()
            {
            }

            public override void DB(object context)
            {
                contact = new string[1] { contactKey };
                int result;
                // The code comes from a numeric typeLabel or from an exact match against the
                // InstantMessageLabels texts. When that fails, the service string is tried against
                // the same texts, so service "skype" still yields UPF.UB.
                UPF labelType = (!int.TryParse(typeLabel, out result)) ? InstantMessageLabels.GetLabelType(typeLabel) : ((UPF)result);
                if (labelType == UPF.I)
                {
                    labelType = InstantMessageLabels.GetLabelType(service);
                }

                switch (labelType)
                {
                    // These three codes are written as their ContactLabels text in type, and
                    // service and label are cleared.
                    case UPF.Z:
                    case UPF.AB:
                    case UPF.BB:
                        type = ContactLabels.GetLabelText(labelType);
                        service = null;
                        label = null;
                        break;
                    // Unmatched: typeLabel becomes label, and also fills service when service is
                    // empty, with the UPF.Z text as type.
                    case UPF.I:
                        label = typeLabel;
                        if (!string.IsNullOrEmpty(typeLabel) && string.IsNullOrEmpty(service))
                        {
                            service = typeLabel;
                        }

                        type = ContactLabels.GetLabelText(UPF.Z);
                        break;
                    // UPF.MB gets its ContactLabels custom text as label, with the UPF.Z text as
                    // type; service is left as it was.
                    case UPF.MB:
                        label = ContactLabels.GetLabelText(labelType);
                        type = ContactLabels.GetLabelText(UPF.Z);
                        break;
                    // Other codes keep a non-empty type or take the InstantMessageLabels UPF.Z
                    // text. They set service to the code's service name, which is null for codes
                    // outside the ten services such as UPF.YB, and copy typeLabel into label. So
                    // typeLabel "skype" gives service "skype" and label "skype".
                    default:
                        if (string.IsNullOrEmpty(type))
                        {
                            type = InstantMessageLabels.GetLabelText(UPF.Z);
                        }

                        service = InstantMessageLabels.GetServiceName(labelType);
                        label = typeLabel;
                        break;
                }
            }

            /// <summary>
            /// On reading, the code is chosen from the service first, then the custom label, then
            /// the type. An unmatched custom label is copied into typeLabel, and into service
            /// when none was set.
            /// </summary>
            public override void OnDeserialization(object sender)
            {
                if (!string.IsNullOrEmpty(type))
                {
                    try
                    {
                        UPF labelType = UPF.Z;
                        if (!string.IsNullOrEmpty(service))
                        {
                            // The service name goes through CVK.Z before an exact lookup among the
                            // ten service names. An unrecognised service gives UPF.I, and label is
                            // not consulted.
                            labelType = InstantMessageLabels.GetServiceType(service);
                        }
                        else if (!string.IsNullOrEmpty(label))
                        {
                            //根据名字
                            labelType = InstantMessageLabels.GetLabelType(label);
                            // A matching label, such as "wechat" with no service, also fills
                            // service from the matched code, here "wechat". Codes without a
                            // service name leave service null.
                            if (labelType != UPF.I)
                            {
                                service = InstantMessageLabels.GetServiceName(labelType);
                            }
                        }
                        else {
                            labelType = InstantMessageLabels.GetLabelType(type);
                        }

                        if (labelType != UPF.I)
                        {
                            this.typeLabel = ((int)labelType).ToString();
                        }
                        else if (string.IsNullOrEmpty(label))
                        {
                            this.typeLabel = ((int)labelType).ToString();
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(service))
                            {
                                this.service = label;
                            }
                            this.typeLabel = label;
                        }
                    }
                    catch
                    {
                        this.typeLabel = label;
                    }
                }
            }
        }

        public class LabeledDate : LabeledProperty
        {
            [DefaultValue(typeof(DateTime), "")]
            public DateTime value;

            public LabeledDate()
            {
            }
        }

        //
        // 摘要:
        //     地址
        public class PostalAddress : LabeledProperty
        {
            public string address;

            public string country;

            [XmlElement("country code")]
            public string countrycode;

            public string state;

            public string city;

            public string sublocality;

            public string street;

            [XmlElement("postal code")]
            public string postcode;

            [XmlIgnore]
            public string fullAddress;

            [XmlIgnore]
            public string shortAddress;

            public PostalAddress()
            {
                
            }
        }

        public class SocialProfile : LabeledProperty
        {
            [XmlIgnore]
            public string userName;

            [XmlIgnore]
            public string userId;

            [XmlIgnore]
            public string displayName;

            [XmlIgnore]
            public string serviceName;

            [XmlIgnore]
            public string profileUrl;

            [XmlIgnore]
            public string teamId;

            [XmlIgnore]
            public string bundleId;

            public SocialProfile()
            {
                // Draws a fresh random id, replacing the one SyncRecord's constructor set.
                id = new Random(Guid.NewGuid().GetHashCode()).Next();
            }
        }
    }
}
