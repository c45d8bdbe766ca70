/*
 * Exercises the contact database API through private routines that read contacts, properties,
 * sub-properties, groups and labels, and that add or edit contacts, properties, sub-properties and
 * a group. Each routine takes its database object from ContactFactory.GetInstance, and TestRead
 * and TestAdd first call Refresh(true, ...) on it through IBatchDB. Additions follow one sequence:
 * a Begin call hands back a new id, the object is fetched by that id, its fields are set, and an
 * Edit call is made with a Progress. In TestAdd and TestAddGroup, that Progress's Complete handler
 * calls the matching End method.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS
{
   public class ContactCase
    {
        /// <summary>
        /// Walks every contact and each of its properties, branching on the property kind; only the
        /// Social and StreetAddress branches go on to read sub-properties.
        /// </summary>
        private void TestRead()
        {
            IContactDB contactDB = ContactFactory.GetInstance();
            // The explicit cast throws InvalidCastException if the factory's instance does not
            // implement IBatchDB.
            bool sync = ((IBatchDB)contactDB).Refresh(true, new Progress());

            foreach (IContactInfo c in contactDB.GetContacts())
            {
                foreach (IProperty pro in contactDB.GetPropertys(c.Id))
                {
                    switch (pro.Id.Kind)
                    {
                        case PropertyKind.Date:

                            break;

                        case PropertyKind.EmailAddress:

                            break;

                        case PropertyKind.IM:

                            break;

                        case PropertyKind.PhoneNumber:

                            break;

                        case PropertyKind.RelatedName:

                            break;

                        case PropertyKind.RingTone:

                            break;

                        case PropertyKind.Social:
                            // Both locals are set from sub-property values chosen by kind, so a
                            // later sub-property of the same kind overwrites the value from an
                            // earlier one.
                            string userName, urlString;

                            foreach (ISubProperty sp in contactDB.GetSubPropertys(pro.Id))
                            {
                                switch (sp.Kind)
                                {
                                    case SubPropertyKind.Service:
                                        userName = sp.Value;
                                        break;

                                    case SubPropertyKind.UserName:
                                        urlString = sp.Value;
                                        break;
                                }
                            }
                            break;

                        case PropertyKind.StreetAddress:
                            foreach (ISubProperty sp in contactDB.GetSubPropertys(pro.Id))
                            {
                                switch (sp.Kind)
                                {
                                    case SubPropertyKind.Country:
                                         
                                        break;

                                    case SubPropertyKind.CountryCode:
                                    default:
                                        // Inside the switch, continue applies to the enclosing
                                        // foreach, so CountryCode and every unlisted kind skip
                                        // straight to the next sub-property.
                                        continue;
                                }
                            }
                            break;

                        case PropertyKind.Url:
                            break;
                    }
                }
            }

            // Gathers members group by group, so a contact that belongs to two groups is added to
            // the list twice.
            List<IContactInfo> contactInfoList = new List<IContactInfo>();
            foreach (IContactGroupInfo g in contactDB.GetGroups())
            {
                foreach (int id in contactDB.GetGroupMembers(g.Id))
                {
                    IContactInfo c = contactDB.GetContact(id);
                    contactInfoList.Add(c);
                }
            }
            List<IPropertyLabel> pplist = new List<IPropertyLabel>();
            foreach (IPropertyLabel ppl in contactDB.GetPropertyLabels())
            {
                pplist.Add(ppl);
            }
        }
        /// <summary>
        /// Creates a contact, gives it an email property and returns the new contact's id.
        /// </summary>
        private int TestAdd()
        {
            IContactDB contactDB = ContactFactory.GetInstance();
            bool sync = ((IBatchDB)contactDB).Refresh(true, new Progress());
            IContactInfo info;
            try
            {
                // SuspendSync is paired with PerformSync in the finally block, so syncing resumes
                // even when a step in between throws.
                contactDB.SuspendSync();
                int newContactId;

                // The new contact's id comes back through the out parameter and is used to fetch
                // the contact object that is then edited.
                bool begin = contactDB.BeginAddContact(0, out newContactId);
                info = contactDB.GetContact(newContactId);
                Progress progress = new Progress();
                // The handler captures info and closes the contact addition with EndAddContact
                // only after EditContact's progress reports completion.
                progress.Complete += delegate(object sender, EventArgs e)
                {
                    int id;
                    bool end = contactDB.EndAddContact(info.Id, out id);
                };
                info.MiddleName = string.Empty;
                info.MiddleName = string.Empty;
                info.GivenName = string.Empty;
                bool result = contactDB.EditContact(info, progress);

                IProperty property;
                Progress progress1 = new Progress();
                IPropertyId propertyId;
                // The property is begun under the id of the contact just created, so it attaches
                // to that contact.
                bool begin1 = contactDB.BeginAddProperty(info.Id, PropertyKind.EmailAddress, out propertyId);
                property = contactDB.GetProperty(propertyId);
                progress1.Complete += delegate(object sender, EventArgs e)
                {
                    IPropertyId pid;
                    bool end1 = contactDB.EndAddProperty(propertyId, out pid);
                };
                (property as IStringProperty).Value = "test.user@mail.example";
                bool result1 = contactDB.EditProperty(property, progress1);
            }
            finally
            {
                contactDB.PerformSync();
            }
            // Reached only if no step threw. info is assigned inside the try.
            return info.Id;
        }
        /// <summary>
        /// Requires contact 1 to have at least one StreetAddress property; with an empty array,
        /// index 0 throws IndexOutOfRangeException before any edit happens.
        /// </summary>
        private void TestEdit()
        {
            IContactDB contactDB = ContactFactory.GetInstance();
            IContactInfo contactInfo = contactDB.GetContact(1);
            IProperty[] property = contactDB.GetPropertys(contactInfo.Id, PropertyKind.StreetAddress);
            IProperty p = property[0];
            ISubProperty subPro = contactDB.GetSubProperty(p.Id, SubPropertyKind.Country);
            subPro.Value = "中国";
            bool b = contactDB.EditSubProperty(subPro, new Progress());
           
        }
        /// <summary>
        /// Adds a StreetAddress property to contact 0, then attaches two sub-properties of kind
        /// Country to it, saving each through its own EditSubProperty call.
        /// </summary>
        private void TestAddMuiltiProperty()
        {
            IContactDB contactDB = ContactFactory.GetInstance();
            IContactInfo contactInfo = contactDB.GetContact(0);
            IPropertyId newPropertyId;
            IProperty property;
            IPropertyId newPropertyIds;
            bool begin = contactDB.BeginAddProperty(contactInfo.Id, PropertyKind.StreetAddress, out newPropertyIds);
            property = contactDB.GetProperty(newPropertyIds);

            // Unlike TestAdd, the addition is ended directly rather than from a Complete handler,
            // so it is finished before sub-properties are attached to property.Id.
            bool end = contactDB.EndAddProperty(newPropertyIds, out newPropertyId);
            ISubProperty subPro;
            bool sub = contactDB.AddSubProperty(property.Id, SubPropertyKind.Country, out subPro);
            subPro.Value = "中国";
            bool b1 = contactDB.EditSubProperty(subPro, new Progress());

            ISubProperty subPros;
            bool sub1 = contactDB.AddSubProperty(property.Id, SubPropertyKind.Country, out subPros);
            subPros.Value = "深圳";
            bool b11 = contactDB.EditSubProperty(subPros, new Progress());
        }
        /// <summary>
        /// Creates a group, names it and saves it, following the same Begin, fetch, Edit and End
        /// sequence used for contacts.
        /// </summary>
        private void TestAddGroup()
        {
            IContactDB contactDB = ContactFactory.GetInstance();
            int groupIndex;
            bool group = contactDB.BeginAddGroup(0, out groupIndex);
            IContactGroupInfo info = contactDB.GetGroup(groupIndex);
            Progress progress = new Progress();
            // EndAddGroup runs only once EditGroup's progress raises Complete, closing the
            // addition begun above.
            progress.Complete += delegate(object sender, EventArgs e)
            {
                int id;
                bool end = contactDB.EndAddGroup(info.Id, out id);
            };
            
            info.Name = "好朋友";
            bool result = contactDB.EditGroup(info, progress);
        }
    }
}
