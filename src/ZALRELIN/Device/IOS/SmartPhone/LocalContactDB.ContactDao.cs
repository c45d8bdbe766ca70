/*
 * Keeps the in-memory cache of contacts and groups parsed from the device, keyed by id. It also
 * tracks the highest id seen for each, so BeginAddContact and BeginAddGroup can claim the next
 * one. It reports a single fixed store, answers count and size without asking the device, and has
 * no property labels. Refresh calls Clear before every pull.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    public partial class LocalContactDB 
    {
        public class ContactDao
        {
            Dictionary<int, Contact> m_Contacts = new Dictionary<int, Contact>();
            Dictionary<int, ContactGroup> m_Groups = new Dictionary<int, ContactGroup>();
            Store store = new Store();

            /// <summary>
            /// Highest id added so far. Add only raises it and Clear resets it, so the next claimed
            /// id is above every cached one.
            /// </summary>
            int m_ContactMaxId;
            int m_GroupMaxId;

            internal System.Collections.IEnumerable Contacts
            {
                get { return m_Contacts.Values; }
            }

            internal System.Collections.IEnumerable Groups
            {
                get { return m_Groups.Values; }
            }

            internal int MaxContactId
            {
                get
                {
                    return m_ContactMaxId;
                }
            }

            internal int MaxGroupId
            {
                get
                {
                    return m_GroupMaxId;
                }
            }
            internal void Clear()
            {
                m_ContactMaxId = 0;
                m_GroupMaxId = 0;
                m_Contacts.Clear();
                m_Groups.Clear();
            }

            internal void Add(Contact contact)
            {
                // Dictionary.Add throws ArgumentException on a duplicate id, and the exception
                // propagates out of Refresh.
                this.m_Contacts.Add(contact.Id, contact);
                m_ContactMaxId = Math.Max(contact.Id, m_ContactMaxId);
            }

            internal void Add(ContactGroup group)
            {
                this.m_Groups.Add(group.Id, group);
                m_GroupMaxId = Math.Max(group.Id, m_GroupMaxId);
            }

            internal Store[] GetStores()
            {
                // There is one fixed store with id 0. Callers get clones of it, and GetStore
                // returns null for any other id.
                return new Store[] { (Store)this.store.Clone() };
            }

            internal Store GetStore(int id)
            {
                if (id == this.store.Id)
                    return (Store)this.store.Clone();

                return null;
            }

            internal bool GetCount(out int count)
            {
                count = m_Contacts.Count;
                return true;
            }

            /// <summary>
            /// Reports a size of 0 and completes the progress at once.
            /// </summary>
            internal bool GetSize(out long total, IProgress progress)
            {
                total = 0;
                progress.FireComplete();
                return true;
            }

            internal Contact GetContact(int id)
            {
                Contact contact;
                if (m_Contacts.TryGetValue(id, out contact))
                    return contact;

                return null;
            }

            internal ContactGroup GetGroup(int id)
            {
                ContactGroup contact;
                if (m_Groups.TryGetValue(id, out contact))
                    return contact;

                return null;
            }

            internal PropertyLabel[] GetPropertyLabels()
            {
                return new PropertyLabel[0];
            }

            /// <summary>
            /// No labels are kept, so every lookup returns null.
            /// </summary>
            internal PropertyLabel GetPropertyLabel(string name)
            {
                return null;
            }
        }
    }
}
