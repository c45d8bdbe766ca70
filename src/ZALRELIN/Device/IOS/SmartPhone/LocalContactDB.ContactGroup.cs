/*
 * Represents a contact group record: id, name, note, and a member map from contact id to contact
 * key. From device data, the id comes from a two-part slash-separated key and the members from the
 * node's members array. Writing puts the name and the member keys back on the node. New groups get
 * a GUID key and their id from BeginAddGroup, and Clone copies the member map.
 */
using System.Collections.Generic;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB
    {
        public class ContactGroup : AbstractEntity ,IContactGroupInfo
        {
            int m_Id;

            string m_Name;
            string m_Note;

            List<Contact> m_Contacts = new List<Contact>();

            /// <summary>
            /// key  id
            /// value key
            /// </summary>
            Dictionary<int, string> m_Members = new Dictionary<int, string>();

            /// <summary>
            /// init a new group
            /// </summary>
            public ContactGroup() : base(GeneralKey(), ContactProtocols.GroupEntityName) { } 


            /// <summary>
            /// init a exist group
            /// </summary>
            public ContactGroup(string key, NSDictionary node): base(key, node) { }

            /// <summary>
            /// Chains to the parameterless constructor for a GUID key; the id is set here because
            /// no key is parsed.
            /// </summary>
            public ContactGroup(int id) : this()
            {
                this.m_Id = id;
            }

            #region IContactGroupInfo 成员

            public int Id
            {
                get { return this.m_Id; }
            }

            /// <summary>
            /// Always 0, matching the single store ContactDao reports.
            /// </summary>
            public int StoreId
            {
                get { return 0; }
            }

            public string Name
            {
                get { return m_Name; }
                set { m_Name = value; }
            }

            public string Note
            {
                get { return m_Note; }
                set { m_Note = value; }
            }

            public Dictionary<int, string> Members
            {
                get { return m_Members; }
            }

            /// <summary>
            /// Returns false and keeps the existing key when the id is already a member.
            /// </summary>
            public bool AddMember(int id, string key)
            {
                if (!m_Members.ContainsKey(id))
                {
                    m_Members.Add(id, key);

                    return true;
                }

                return false;
            }

            public bool RemoveMember(int id)
            {
                if (m_Members.ContainsKey(id))
                {
                    return m_Members.Remove(id);
                }

                return false;
            }

            #endregion

            protected override void OnParseKey(string keyStr)
            {
                // A failed parse is only logged at debug level, and the id is left at -1.
                if (!ContactProtocols.ParseGroupRecordKey(keyStr, out this.m_Id))
                {
                    Loger.WriteLine("GroupRecord AnalysisGroupRecordKey Error,keyStr:" + keyStr, LogerLevel.Debug);
                }
            }

            protected override void OnParseNode(NSDictionary node)
            {
                m_Name = node.TryGetString("name");
                // Members are replaced only when the key is present. Each entry must be a numeric
                // string, used as both id and key: "15" gives 15 mapped to "15", and a non-numeric
                // entry makes int.Parse throw.
                if (node.ContainsKey("members"))
                {
                    NSArray array = (NSArray)node["members"];
                    m_Members.Clear();
                    foreach (var item in array)
                    {
                        m_Members.Add(int.Parse((string)item), item.ToString());
                    }
                }
            }

            protected override NSDictionary OnGetNode()
            {
                NSDictionary node = base.OnGetNode();
                node.TrySetNotNullString("name",  m_Name);
                // The array is rebuilt from the member keys each time, so removed members drop out
                // of the sent node.
                NSArray array = new NSArray();
                foreach (var item in Members)
                {
                    array.Add(item.Value);
                }
                node.TrySetValue("members", array);
                return node;
            }

            public override object Clone()
            {
                LocalContactDB.ContactGroup clone = (LocalContactDB.ContactGroup)base.Clone();
                clone.m_Id = this.m_Id;
                clone.m_Name = m_Name;
                clone.m_Note = m_Note;
                // A separate member map means AddMember or RemoveMember on the copy leaves this
                // group unchanged.
                clone.m_Members = new Dictionary<int, string>();
                foreach (var item in m_Members)
                {
                    clone.m_Members.Add(item.Key, item.Value);
                }
                return clone;
            }
        }
    }
}
