/*
 * Defines the serializable record types behind an iOS contact and its properties. ContactRecord
 * holds the contact's own fields and builds FullName from them. Each nested PropertyRecord type
 * describes one property, keyed by a typeId/ownerId/id string that ParseKey and FormatKey convert
 * in both directions. NamedPropertyRecord and IMAddressPropertyRecord translate between an
 * in-memory name and the serialized type, label and service strings. That name holds either a
 * numeric PropertyLabelId or free text. OnSerialization fills the serialized fields from name, and
 * OnDeserialization rebuilds name from them.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;

namespace ZALRELIN.Device.IOS.Contacts
{
    /// <summary>
    /// Represents a contact info stored in iPhone local database.
    /// </summary>
    internal class ContactRecord : ContactBaseRecord
    {
        #region --XmlIgnore--

        /// <summary>
        /// XmlIgnore fields are held in memory only and are never written or read by XmlSerializer.
        /// </summary>
        [XmlIgnore]
        [Obfuscation(Exclude=true, Feature="renaming")]
        public string fullname;

        [XmlIgnore]
        [Obfuscation(Exclude=true, Feature="renaming")]
        public string formalname;

        [XmlIgnore]
        [Obfuscation(Exclude=true, Feature="renaming")]
        public string accountname;

        [XmlIgnore]
        [Obfuscation(Exclude=true, Feature="renaming")]
        public int nameid;

        [XmlIgnore]
        [Obfuscation(Exclude=true, Feature="renaming")]
        public string picture;

        [XmlIgnore]
        [Obfuscation(Exclude=true, Feature="renaming")]
        public string ringtone;

        [XmlIgnore]
        [Obfuscation(Exclude=true, Feature="renaming")]
        public DateTime createTime;

        [XmlIgnore]
        [Obfuscation(Exclude=true, Feature="renaming")]
        public DateTime modifyTime;

        [XmlIgnore]
        [Obfuscation(Exclude=true, Feature="renaming")]
        public bool favorited;

        [XmlIgnore]
        [Obfuscation(Exclude=true, Feature="renaming")]
        public string guid;

        #endregion --XmlIgnore--
        
        #region -- Constructor -- 
        public ContactRecord()
        {
            // Every ContactRecord gets this fixed entity name when it is constructed.
            this.EntityName = "com.apple.contacts.Contact";
        }

        /// <summary>
        /// The getter delegates to ContactName.GetFullName with the stored fullname and the name
        /// parts, so a read may return something other than what was assigned. The setter stores
        /// only the raw fullname.
        /// </summary>
        public string FullName
        {
            get
            {
                return ContactName.GetFullName(this.fullname, 
                    this.firstname, this.middlename, this.lastname, this.prefix, this.suffix);
            }

            set
            {
                this.fullname = value;
            }
        }

        #endregion

        #region -- Members --

        /// <summary>
        /// Base of the property records. The contact field is the serialized link back to the
        /// owning contact, filled with ownerId by NamedPropertyRecord.OnSerialization and its IM
        /// override.
        /// </summary>
        public class PropertyRecord : EntityRecord
        {
            [XmlIgnore]
            public string ownerId;

            [XmlIgnore]
            public int typeId;

            [Obfuscation(Exclude=true, Feature="renaming")]
            public string[] contact;

            /// <summary>
            /// Splits on '/' and fills the fields only when there are exactly three parts. A null
            /// or empty key, or any other shape, leaves all fields untouched. Example: "3/abc/17"
            /// gives typeId 3, ownerId "abc" and id 17. A non-numeric part makes TryParse write 0,
            /// so "x/abc/17" gives typeId 0. An ownerId containing '/' yields more than three
            /// parts, and the key is then ignored.
            /// </summary>
            public override void ParseKey(string key)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    string[] ss = key.Split('/');
                    if (ss.Length == 3)
                    {
                        int.TryParse(ss[0], out this.typeId);
                        this.ownerId = ss[1];
                        int.TryParse(ss[2], out this.id);
                    }
                }
            }

            /// <summary>
            /// Writes the same shape that ParseKey reads, using invariant number formatting so the
            /// digits do not depend on the current culture. Example: typeId 3, ownerId "abc" and id
            /// 17 give "3/abc/17".
            /// </summary>
            public override string FormatKey()
            {
                return string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0}/{1}/{2}", this.typeId, this.ownerId, this.id);
            }
        }

        public class GroupPropertyRecord : PropertyRecord
        {
            [XmlIgnore]
            public int GroupId;
        }

        public class StringPropertyRecord : PropertyRecord
        {
            [Obfuscation(Exclude=true, Feature="renaming")]
            public string value;
        }

        public class NamedPropertyRecord : PropertyRecord
        {
            [Obfuscation(Exclude=true, Feature="renaming")]
            public string type;

            [Obfuscation(Exclude=true, Feature="renaming")]
            public string label;

            [XmlIgnore]
            public string name;

            /// <summary>
            /// Maps the in-memory name to the serialized type and label. A preset id is written as
            /// its own type with no label. A mapped non-preset id is written as the Free type,
            /// labelled with the id's label name. An unmapped name is written as the Free type with
            /// the name itself as label.
            /// </summary>
            public override void OnSerialization(object sender)
            {
                // contact is rebuilt as a one-element array holding ownerId on every
                // serialization.
                this.contact = new string[] { this.ownerId };

                int typeId;
                ZALRELIN.Device.Base.PropertyLabelId propertyId;

                // A numeric name is cast straight to PropertyLabelId without any lookup. Example:
                // "5" becomes id 5 whatever text label 5 has; any other text goes through
                // PropertyLabelMapping.GetLabelId.
                if (int.TryParse(this.name, out typeId))
                {
                    propertyId = (ZALRELIN.Device.Base.PropertyLabelId)typeId;
                }
                else
                {
                    propertyId = ZALRELIN.Device.Base.PropertyLabelMapping.GetLabelId(this.name, true);
                }

                if (propertyId != ZALRELIN.Device.Base.PropertyLabelId.None)
                {
                    if (ZALRELIN.Device.Base.PropertyLabelMapping.IsPreset(propertyId))
                    {
                        this.label = null;
                        this.type = ZALRELIN.Device.Base.PropertyLabelMapping.GetLabelName(propertyId);
                    }
                    else
                    {
                        this.type = ZALRELIN.Device.Base.PropertyLabelMapping.GetLabelName(ZALRELIN.Device.Base.PropertyLabelId.Free);
                        // The label is the name of the mapped id rather than the raw name, which
                        // may be the id's digits.
                        if (!string.Equals(this.type, this.name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Custom
                            this.label = ZALRELIN.Device.Base.PropertyLabelMapping.GetLabelName(propertyId);
                        }
                        else
                        {
                            this.label = ZALRELIN.Device.Base.PropertyLabelMapping.GetLabelName(propertyId);
                        }
                    }
                }
                else
                {
                    this.type = ZALRELIN.Device.Base.PropertyLabelMapping.GetLabelName(ZALRELIN.Device.Base.PropertyLabelId.Free);
                    // A name that already equals the Free type name, ignoring case, would only
                    // repeat the type, so the label is left null.
                    if (!string.Equals(this.type, this.name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        this.label = this.name;
                    }
                    else
                    {
                        this.label = null;
                    }
                }
            }

            /// <summary>
            /// Rebuilds name from type and label, and changes nothing when type is null or empty.
            /// The type is looked up first, and only a Free type falls back to looking up the
            /// label. A Free id without a label, and any other mapped id, become the id's number as
            /// text. An unmapped id without a label becomes the number of None. An unmapped id with
            /// a label keeps the label text. If a lookup throws, the label is used as name.
            /// </summary>
            public override void OnDeserialization(object sender)
            {
                if (!string.IsNullOrEmpty(this.type))
                {
                    try
                    {
                        ZALRELIN.Device.Base.PropertyLabelId propid = ZALRELIN.Device.Base.PropertyLabelMapping.GetLabelId(this.type);
                        if (propid == ZALRELIN.Device.Base.PropertyLabelId.Free && !string.IsNullOrEmpty(this.label))
                        {
                            propid = ZALRELIN.Device.Base.PropertyLabelMapping.GetLabelId(this.label);
                        }
                        if (propid == ZALRELIN.Device.Base.PropertyLabelId.Free && string.IsNullOrEmpty(this.label))
                        {
                            this.name = ((int)propid).ToString();
                        }
                        else if (propid != ZALRELIN.Device.Base.PropertyLabelId.None)
                        {
                            this.name = ((int)propid).ToString();
                        }
                        else if (string.IsNullOrEmpty(this.label))
                        {
                            this.name = ((int)propid).ToString();
                        }
                        else
                        {
                            this.name = this.label;
                        }
                    }
                    catch
                    {
                        this.name = this.label;
                    }
                }
            }
        }

        public class NormalPropertyRecord : NamedPropertyRecord
        {
            [Obfuscation(Exclude=true, Feature="renaming")]
            public string value;

            [XmlIgnore]
            public int primary;
        }

        public class IMAddressPropertyRecord : NamedPropertyRecord
        {
            [Obfuscation(Exclude=true, Feature="renaming")]
            public string user;

            [Obfuscation(Exclude=true, Feature="renaming")]
            public string service;

            [XmlIgnore]
            public int primary;

            /// <summary>
            /// IM version of the name-to-field mapping, which also fills service. Yahoo, ICQ and QQ
            /// are written as their own type only, with service and label cleared. MSN is written
            /// as the Free type, labelled with the MSN label name. Other mapped ids keep an
            /// existing type or else take the Free type, get service from the id, and take name as
            /// label.
            /// </summary>
            public override void OnSerialization(object sender)
            {
                this.contact = new string[] { this.ownerId };

                int typeId;
                ZALRELIN.Device.Base.PropertyLabelId propertyId;
                if (int.TryParse(this.name, out typeId))
                {
                    propertyId = (ZALRELIN.Device.Base.PropertyLabelId)typeId;
                }
                else
                {
                    propertyId = ZALRELIN.Device.Base.IMServiceMapping.GetLabelId(this.name);
                }
                // service is tried only when name gave no id, so a numeric or mapped name wins
                // over the stored service.
                if (propertyId == ZALRELIN.Device.Base.PropertyLabelId.None)
                {
                    propertyId = ZALRELIN.Device.Base.IMServiceMapping.GetLabelId(this.service);
                }
                if (propertyId != ZALRELIN.Device.Base.PropertyLabelId.None)
                {
                    switch (propertyId)
                    {
                        case ZALRELIN.Device.Base.PropertyLabelId.Yahoo:
                        case ZALRELIN.Device.Base.PropertyLabelId.ICQ:
                        case ZALRELIN.Device.Base.PropertyLabelId.QQ:
                            this.type = ZALRELIN.Device.Base.PropertyLabelMapping.GetLabelName(propertyId);
                            this.service = null;
                            this.label = null;
                            break;
                        case ZALRELIN.Device.Base.PropertyLabelId.MSN:
                            this.label = ZALRELIN.Device.Base.PropertyLabelMapping.GetLabelName(propertyId);
                            this.type = ZALRELIN.Device.Base.PropertyLabelMapping.GetLabelName(ZALRELIN.Device.Base.PropertyLabelId.Free);
                            break;
                        default:
                            if (string.IsNullOrEmpty(this.type))
                            {
                                this.type = ZALRELIN.Device.Base.IMServiceMapping.GetLabelName(ZALRELIN.Device.Base.PropertyLabelId.Free);
                            }
                            this.service = ZALRELIN.Device.Base.IMServiceMapping.GetIMService(propertyId);
                            this.label = this.name;
                            break;
                    }
                }
                else
                {
                    // For an unmapped name, the raw name becomes the label. It also becomes the
                    // service when none was set, so a custom service name is not lost.
                    this.label = this.name;
                    if (!string.IsNullOrEmpty(this.name) && string.IsNullOrEmpty(this.service))
                    {
                        this.service = this.name;
                    }
                    this.type = ZALRELIN.Device.Base.PropertyLabelMapping.GetLabelName(ZALRELIN.Device.Base.PropertyLabelId.Free);
                }
            }

            /// <summary>
            /// Rebuilds name from service, label or type, preferring them in that order, and does
            /// nothing when type is empty. A service gives the id through GetLabelType. Otherwise a
            /// label is looked up and, when it maps, also fills service. Otherwise type is looked
            /// up. A mapped id other than Free becomes its number as text. With no label, the
            /// number of the Free or None id is used.
            /// </summary>
            public override void OnDeserialization(object sender)
            {
                if (!string.IsNullOrEmpty(this.type))
                {
                    try
                    {
                        // Free is only a starting value, since each of the three branches below
                        // replaces it.
                        ZALRELIN.Device.Base.PropertyLabelId propid = ZALRELIN.Device.Base.PropertyLabelId.Free;
                        if (!string.IsNullOrEmpty(this.service))
                        {
                            propid = ZALRELIN.Device.Base.IMServiceMapping.GetLabelType(this.service);
                        }
                        else if (!string.IsNullOrEmpty(this.label))
                        {
                            propid = ZALRELIN.Device.Base.IMServiceMapping.GetLabelId(this.label);
                            if (propid != ZALRELIN.Device.Base.PropertyLabelId.None)
                            {
                                this.service = ZALRELIN.Device.Base.IMServiceMapping.GetIMService(propid);
                            }
                        }
                        else
                        {
                            propid = ZALRELIN.Device.Base.IMServiceMapping.GetLabelId(this.type);
                        }

                        if (propid != ZALRELIN.Device.Base.PropertyLabelId.None && propid != ZALRELIN.Device.Base.PropertyLabelId.Free)
                        {
                            this.name = ((int)propid).ToString();
                        }
                        else if (string.IsNullOrEmpty(this.label))
                        {
                            this.name = ((int)propid).ToString();
                        }
                        else
                        {
                            // An unmapped label is kept as the name, and as the service when none
                            // was set, so a custom IM service survives a round trip.
                            if (string.IsNullOrEmpty(this.service))
                            {
                                this.service = this.label;
                            }
                            this.name = this.label;
                        }

                    }
                    catch
                    {
                        // Any exception in the mapping falls back to the label text as name.
                        this.name = this.label;
                    }
                }
            }
        }

        public class DatePropertyRecord : NamedPropertyRecord
        {
            [Obfuscation(Exclude=true, Feature="renaming")]
            [System.ComponentModel.DefaultValue(typeof(DateTime), "")]
            public DateTime value;
        }

        public class AddressPropertyRecord : NamedPropertyRecord
        {
            [Obfuscation(Exclude=true, Feature="renaming")]
            public string address;

            [Obfuscation(Exclude=true, Feature="renaming")]
            public string country;

            /// <summary>
            /// The XmlElement names replace the field names in the XML form, here and for postcode.
            /// </summary>
            [XmlElement("country code")]
            [Obfuscation(Exclude=true, Feature="renaming")]
            public string countrycode;

            [Obfuscation(Exclude=true, Feature="renaming")]
            public string state;

            [Obfuscation(Exclude=true, Feature="renaming")]
            public string city;

            [Obfuscation(Exclude=true, Feature="renaming")]
            public string sublocality;

            [Obfuscation(Exclude=true, Feature="renaming")]
            public string street;

            [XmlElement("postal code")]
            [Obfuscation(Exclude=true, Feature="renaming")]
            public string postcode;

            /// <summary>
            /// pobox and extendedData are kept in memory only.
            /// </summary>
            [XmlIgnore]
            public string pobox;

            [XmlIgnore]
            public string extendedData;
        }

        public class OrganizationPropertyRecord : NamedPropertyRecord
        {
            [XmlIgnore]
            public string company;

            [XmlIgnore]
            public string department;

            [XmlIgnore]
            public string job;

            [XmlIgnore]
            public string title;

            [XmlIgnore]
            public string symbol;

            [XmlIgnore]
            public string pronunciation;

            [XmlIgnore]
            public string officelocation;

            public OrganizationPropertyRecord()
            {
                // Each new record gets a pseudo-random id from a Random seeded with a fresh Guid's
                // hash. Next returns a value from 0 to int.MaxValue - 1, so ids are non-negative,
                // but two records can draw the same one.
                this.id = new Random(Guid.NewGuid().GetHashCode()).Next();
            }
        }

        #endregion --Members--
    }
}
