/*
 * Holds one contact: name parts and pronunciations, work details, note, nickname, birthday, photo
 * bytes, and a map of its properties keyed by PropertyId. A new contact gets a GUID key and an id
 * from BeginAddContact. A contact read from the device takes its integer key as the id and fills
 * its fields from the node. OnGetNode writes the fields back onto that node for SendChanges, and
 * ParseContact copies a caller's edits in without touching properties or the photo. Clone gives
 * each copy its own property map, so property changes on a copy stay on the copy.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        public class Contact : AbstractEntity, IContactInfo
        {
            /// <summary>
            /// Numeric device id: parsed from the record key, or set by the id constructor when
            /// BeginAddContact claims a new one.
            /// </summary>
            int m_Id;
            /// <summary>
            /// Set only by ParseContact; device parsing leaves it at 0.
            /// </summary>
            int m_StoreId;

            string givenName;
            string middleName;
            string familyName;
            DateTime createTime;
            DateTime modifyTime;
            string m_Prefix;
            string m_Suffix;
            string m_GivenPronunciation;
            string m_FamilyPronunciation;
            string m_MiddlePronunciation;
            bool m_Favorited;
            string note;
            string nickname;
            string job_title;
            string company;
            string department;
            DateTime dataTime;
            /// <summary>
            /// Whether a birthday is present. OnGetNode writes the birthday key when this is true
            /// and removes it when false.
            /// </summary>
            bool useBirthday;
            byte[] image;
            /// <summary>
            /// Keyed by PropertyId, whose equality looks only at contact id, kind and identifier.
            /// </summary>
            Dictionary<PropertyId, Property> propertys = new Dictionary<PropertyId, Property>();
            /// <summary>
            /// A new contact gets a braced GUID key and the contact entity name; its id stays 0
            /// unless the id constructor sets it.
            /// </summary>
            public Contact() : base(GeneralKey(), ContactProtocols.ContactEntityName) { }
            /// <summary>
            /// An existing contact's key must be an integer string, since OnParseKey uses
            /// int.Parse.
            /// </summary>
            public Contact(string key, NSDictionary node): base(key, node) { }

            public Contact(int id) : this()
            {
                this.m_Id = id;
            }

            #region IContactInfo 成员

            public int Id
            {
                get { return this.m_Id; }
            }

            public int StoreId
            {
                get { return m_StoreId; }
            }
            
            public string GivenName
            {
                get { return givenName; }
                set { givenName = value; }
            }

            public string MiddleName
            {
                get { return middleName; }
                set { middleName = value; }
            }

            public string FamilyName
            {
                get { return familyName; }
                set { familyName = value; }
            }

            public DateTime CreateTime
            {
                get { return createTime; }
                set { createTime = value; }
            }

            public DateTime ModifyTime
            {
                get { return modifyTime; }
                set { modifyTime = value; }
            }

            public string Prefix
            {
                get { return m_Prefix; }
                set { m_Prefix = value; }
            }

            /// <summary>
            /// js , jr...
            /// </summary>
            public string Suffix
            {
                get { return m_Suffix; }
                set { m_Suffix = value; }
            }

            public string GivenPronunciation
            {
                get { return m_GivenPronunciation; }
                set { m_GivenPronunciation = value; }
            }

            public string FamilyPronunciation
            {
                get { return m_FamilyPronunciation; }
                set { m_FamilyPronunciation = value; }
            }

            public string MiddlePronunciation
            {
                get { return m_MiddlePronunciation; }
                set { m_MiddlePronunciation = value; }
            }

            public bool Favorited
            {
                get { return m_Favorited; }
                set { m_Favorited = value; }
            }

            public string Note
            {
                get { return note; }
                set { note = value; }
            }

            public string Nickname
            {
                get { return nickname; }
                set { nickname = value; }
            }

            public string JobTitle
            {
                get { return job_title; }
                set { job_title = value; }
            }

            public string Company
            {
                get { return company; }
                set { company = value; }
            }

            public string Department
            {
                get { return department; }
                set { department = value; }
            }

            public DateTime Birthday
            {
                get { return dataTime; }
                // MinValue means no birthday: setting it turns useBirthday off, so the next
                // OnGetNode removes the key. Any other date turns it on.
                set { dataTime = value; useBirthday = value != DateTime.MinValue; }
            }

            /// <summary>
            /// Scans all properties and keeps the largest Identifier of the given kind, or 0 if
            /// there are none; e.g. phones with identifiers 2 and 7 and an email with 9 give 7 for
            /// PhoneNumber.
            /// </summary>
            public int GetMaxIdentifier(PropertyKind kind)
            {
                int identifier = 0;
                foreach (var item in propertys)
                {
                    if (item.Key.Kind == kind)
                    {
                        identifier = Math.Max(item.Key.Identifier, identifier);
                    }
                }

                return identifier;
            }

            public System.Collections.IEnumerable Propertys
            {
                get { return this.propertys.Values; }
            }

            public bool TryGetProperty(PropertyId id, out Property property)
            {
                return this.propertys.TryGetValue(id, out property);
            }

            public void AddProperty(Property property)
            {
                // Throws ArgumentException if a property with an equal id is already attached.
                this.propertys.Add(property.Id, property);
            }

            public bool RemoveProperty(PropertyId id)
            {
                return this.propertys.Remove(id);
            }

            #endregion
            
            /// <summary>
            /// copy all,but exclude propertys and picture
            /// </summary>
            /// <param name="contact"></param>
            internal void ParseContact(IContactInfo contact)
            {
                if (contact == null)
                    throw new ArgumentNullException("contact");

                // Goes through the Birthday setter rather than the field, so useBirthday follows
                // the copied date. The id, properties and image are left as they are.
                this.Birthday = contact.Birthday;
                this.company = contact.Company;
                this.createTime = contact.CreateTime;
                this.department = contact.Department;
                this.familyName = contact.FamilyName;
                this.m_FamilyPronunciation = contact.FamilyPronunciation;
                this.m_Favorited = contact.Favorited;
                this.givenName = contact.GivenName;
                this.m_GivenPronunciation = contact.GivenPronunciation;
                this.job_title = contact.JobTitle;
                this.middleName = contact.MiddleName;
                this.m_MiddlePronunciation = contact.MiddlePronunciation;
                this.modifyTime = contact.ModifyTime;
                this.nickname = contact.Nickname;
                this.note = contact.Note;
                this.m_Prefix = contact.Prefix;
                this.m_StoreId = contact.StoreId;
                this.m_Suffix = contact.Suffix;
            }

            /// <summary>
            /// Returns null when the device record had no image; otherwise returns a new Picture
            /// over the same byte array.
            /// </summary>
            internal Picture GetPicture()
            {
                if (this.image != null)
                    return new Picture(this.m_Id, this.image);
                else
                    return null;
            }
            protected override void OnParseKey(string keyStr)
            {
                // A non-integer key throws FormatException out of the constructor.
                this.m_Id = int.Parse(keyStr);
            }

            protected override void OnParseNode(NSDictionary node)
            {
                this.givenName = node.TryGetString("first name");
                this.middleName = node.TryGetString("middle name");
                this.familyName = node.TryGetString("last name");
                this.note = node.TryGetString("notes");
                this.nickname = node.TryGetString("nickname");
                this.m_Suffix = node.TryGetString("suffix");
                this.m_Prefix = node.TryGetString("title");
                // The value is cast straight to byte[], so the node must hold raw data under the
                // image key.
                if (node.ContainsKey("image"))
                {
                    this.image = (byte[])node["image"];
                }
                this.job_title = node.TryGetString("job title");
                this.company = node.TryGetString("company name");
                this.department = node.TryGetString("department");
                this.m_FamilyPronunciation = node.TryGetString("last name yomi");
                this.m_GivenPronunciation = node.TryGetString("first name yomi");
                // The presence of the key, not its value, decides useBirthday. The value itself
                // must be a DateTime, or the cast throws.
                this.useBirthday = node.ContainsKey("birthday");
                if (this.useBirthday)
                {
                    this.dataTime = (DateTime)node["birthday"];
                }
            }

            protected override NSDictionary OnGetNode()
            {
                // Starts from the node parsed from the device, or from a new one holding only the
                // entity name, so keys this class does not handle are sent back unchanged.
                NSDictionary node = base.OnGetNode();
                SetString(node, "first name", this.givenName);
                SetString(node, "last name", this.familyName);
                node.TrySetNotNullString("last name yomi", this.m_FamilyPronunciation);
                node.TrySetNotNullString("first name yomi", this.m_GivenPronunciation);
                node.TrySetString("middle name", middleName);
                // A cleared image or birthday removes its key, so the sent node no longer carries
                // the old value.
                if (image != null)
                {
                    node.TrySetValue("image", image);
                }
                else if(node.ContainsKey("image"))
                {
                    node.Remove("image");
                }
                SetString(node, "notes", note);
                SetString(node, "nickname", nickname);
                SetString( node, "suffix", m_Suffix);
                SetString( node, "title", m_Prefix);
                SetString( node, "job title", job_title);
                SetString( node, "company name", company);
                SetString( node, "department", department);
                if (useBirthday)
                {
                    node.TrySetValue("birthday", dataTime);
                }
                else if (node.ContainsKey("birthday"))
                {
                    bool r = node.Remove("birthday");
                }
                return node;
            }

            /// <summary>
            /// A key already present is overwritten through TrySetValue even when the value is null
            /// or empty, so clearing a field replaces the device value. A key not yet present goes
            /// through TrySetNotNullString.
            /// </summary>
            private void SetString(NSDictionary node, string key, string value)
            {
                if (node.ContainsKey(key))
                    node.TrySetValue(key, value);
                else
                    node.TrySetNotNullString(key, value);
            }

            /// <summary>
            /// Starts from a memberwise copy, so the node and the image array stay shared. The
            /// property map is rebuilt from cloned ids and cloned properties, so changes to the
            /// copy's properties do not reach the cached contact.
            /// </summary>
            public override object Clone()
            {
                LocalContactDB.Contact clone = (LocalContactDB.Contact)base.Clone();

                clone.propertys = new Dictionary<PropertyId,Property>();
                foreach (var item in propertys)
                {
                    clone.propertys.Add((PropertyId)item.Key.Clone(), (Property)item.Value.Clone());
                }
                
                return clone;
            }
        }
    }
}
