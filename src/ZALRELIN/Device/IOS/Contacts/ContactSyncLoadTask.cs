/*
 * Loads every contact and group from an iOS device through a contacts sync session into the
 * ContactManager, emptying its lists first. OnWork starts the sync service, requests all records,
 * then keeps sending acknowledgement requests until the callback sets isLoadFinished or the task
 * is cancelled. Each batch goes to OnLoadContacts, which creates the batch's contacts, attaches
 * their properties through AddProperty, then creates groups and links their members. Contacts are
 * found through newContactDict, which holds every contact created during this run, and each new
 * object gets AcceptChanges so it starts out unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device;
using ZALRELIN.Serialization;
namespace ZALRELIN.Device.IOS.Contacts
{
    class ContactSyncLoadTask:MobileSyncTask
    {
        /// <summary>
        /// Manager whose Contacts and Groups lists this task fills.
        /// </summary>
        private ContactManager owner;
        /// <summary>
        /// Contacts created by this task, keyed by Contact.Key, and kept across batches, so
        /// property owner ids and group member ids can match contacts from earlier batches;
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        private Dictionary<string, Contact> newContactDict;
        /// <summary>
        /// Set by OnLoadContacts to end the acknowledgement loop in OnWork.
        /// </summary>
        private bool isLoadFinished;

        public ContactSyncLoadTask(ContactManager owner, SyncCompletedHandler completed, object userState)
            : base(owner.Device.BaseDevice, completed, userState)
        {
            this.Name = "LoadContacts";
            this.owner = owner;
            newContactDict = new Dictionary<string, Contact>();
            // Both states are set to Busy when the task is built, before OnWork runs.
            this.owner.Contacts.syncState = SyncState.Busy;
            this.owner.syncState = SyncState.Busy;
        }

        protected override bool OnWork(object workUserState)
        {
            // Fixed step total for progress; the loop calls IncStep once per acknowledgement,
            // which can be more or fewer than this.
            this.StepCount = 9;
            // Each request's outcome is ANDed in, so one failed request makes OnWork return false
            // while the loop still goes on.
            bool result = true;
            MobileSyncService syncService = this.SyncService;
            // Run on its own, the task starts its own service (Start does nothing when the commit's
            // started service was handed over).
            if (syncService != null && syncService.Start())
            {
                using (MobileSyncSession session = syncService.NewContactsSession)
                {
                    // Cleared before the first request so a flag left from an earlier run cannot
                    // skip the loop.
                    isLoadFinished = false;

                    // Both lists are emptied so they hold only records from this load.
                    owner.Groups.ListClear();
                    owner.Contacts.ListClear();

                    // The first request fetches all records, and its callback processes the first
                    // batch.
                    MobileSyncTask.RequestTask task = new MobileSyncTask.RequestTask(syncService, session.GetAllRecordsFromDeviceRequest, new SyncCompletedHandler(OnLoadContacts), null);
                    result &= this.ExecuteTask(task);

                    // Each acknowledgement returns the next batch to OnLoadContacts; the loop ends
                    // only through the flag or cancellation.
                    while (!IsCancelled && !isLoadFinished)
                    {
                        MobileSyncTask.RequestTask task1 = new MobileSyncTask.RequestTask(syncService, session.AcknowledgeChangesFromDeviceRequest, new SyncCompletedHandler(OnLoadContacts), null);
                        result &= this.ExecuteTask(task1);

                        this.IncStep();
                    }
                }
            }

            // base.OnWork runs only when every request succeeded, because && stops early.
            return result && base.OnWork(workUserState);
        }

        /// <summary>
        /// Handles one batch: the result is a property list array whose third element (index 2) is
        /// the record dictionary; an array of two or fewer elements, a non-dictionary there, or a
        /// failed result ends the load.
        /// </summary>
        private void OnLoadContacts(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeed)
            {
                NSPropertyList plist = (NSPropertyList)e.SyncResult;
                if (plist == null || plist.ContectType != NSDataType.Array || ((ArrayList)plist.ContentArray).Count <= 2)
                {
                    isLoadFinished = true;
                    return;
                }

                NSDictionary dict = ((ArrayList)plist.ContentArray)[2] as NSDictionary;
                if (dict == null)
                {
                    isLoadFinished = true;
                }
                else
                {
                    // Contacts and properties share one dictionary, so the contacts of the batch
                    // are stored first and the properties attach to them in a second pass.
                    foreach (KeyValuePair<string, object> pair in dict)
                    {
                        // Contacts pass: each contact is added to the manager and to
                        // newContactDict before any property looks up its owner.
                        if (RecordEntity.GetEntity(pair).EntityType == RecordEntity.EntityType.Contact)
                        {
                            ContactRecord contactRecord = RecordEntity.GetEntity<ContactRecord>(pair);
                            Contact contact = new Contact(owner, contactRecord);
                            owner.Contacts.ListAdd(contact);

                            contact.AcceptChanges();

                            newContactDict.Add(contact.Key, contact);
                        }
                    }
                    foreach (KeyValuePair<string, object> pair in dict)
                    {
                        if (RecordEntity.GetEntity(pair).EntityType != RecordEntity.EntityType.Contact)
                        {
                            IEntityRecord persitEntity = RecordEntity.GetEntity(pair);
                            ContactRecord.PropertyRecord property = persitEntity as ContactRecord.PropertyRecord;
                            if (property != null)
                            {
                                Contact ownerContact = null;
                                // Owner lookup tries up to three keys: first the property's
                                // ownerId; on OS major version 13 or later it then tries the
                                // property's own Key, then that Key with ":ABPerson" appended. For
                                // example, if ownerId "A" is not found and the Key is "7", it
                                // tries "7", then "7:ABPerson". Below 13, only ownerId is tried.
                                if (!newContactDict.TryGetValue(property.ownerId, out ownerContact))
                                {
                                    if (owner.Device.DeviceInfo.OSVersionCode.Major >= 13)
                                    {
                                        property.ownerId = persitEntity.Key;
                                    }

                                }
                                if (ownerContact == null)
                                {
                                    if (!newContactDict.TryGetValue(property.ownerId, out ownerContact))
                                    {
                                        if (owner.Device.DeviceInfo.OSVersionCode.Major >= 13)
                                        {
                                            property.ownerId += ":ABPerson";
                                            newContactDict.TryGetValue(property.ownerId, out ownerContact);
                                        }
                                    }
                                }
                                // A property whose owner is never found is dropped.
                                if (ownerContact != null)
                                {
                                    AddProperty(ownerContact, property);
                                }
                            }
                        }
                    }

                    // Groups are read in a last pass over the same batch so member lookups see
                    // every contact of this batch; members arriving in a later batch are not
                    // linked.
                    foreach (KeyValuePair<string, object> pair in dict)
                    {
                        if (RecordEntity.GetEntity(pair).EntityType == RecordEntity.EntityType.Group)
                        {
                            // The group is added to the manager and marked unchanged before its
                            // members are linked.
                            ContactGroup cg = new ContactGroup(owner, RecordEntity.GetEntity<GroupRecord>(pair));
                            owner.Groups.ListAdd(cg);

                            cg.AcceptChanges();

                            foreach (string id in cg.MemberIds)
                            {
                                Contact contact = null;
                                // Member ids that match no contact are skipped.
                                if (newContactDict.TryGetValue(id, out contact))
                                {
                                    // The link is stored on the contact as a GroupProperty holding
                                    // the group's id.
                                    Contact.GroupProperty gp = new Contact.GroupProperty();
                                    gp.GroupId = cg.Id;
                                    gp.owner = contact;
                                    contact.Groups.ListAdd(gp);
                                    gp.AcceptChanges();
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A failed request ends the loop, and the contacts added so far stay in the lists.
                isLoadFinished = true;
            }
        }

        /// <summary>
        /// Puts a property record into the matching list on the contact and marks it unchanged;
        /// each case casts to its record subclass, so a record of another subclass throws
        /// InvalidCastException. Types with no case are ignored.
        /// </summary>
        private void AddProperty(Contact ownerContact, ContactRecord.PropertyRecord propertyRecord)
        {
            switch (propertyRecord.EntityType)
            {
                case RecordEntity.EntityType.PhoneNumber:
                    Contact.NormalProperty phone = new Contact.NormalProperty((ContactRecord.NormalPropertyRecord)propertyRecord);
                    ownerContact.PhoneNumbers.ListAdd(phone);
                    phone.AcceptChanges();
                    break;
                case RecordEntity.EntityType.EmailAddress:
                    Contact.NormalProperty email = new Contact.NormalProperty((ContactRecord.NormalPropertyRecord)propertyRecord);
                    ownerContact.Emails.ListAdd(email);
                    email.AcceptChanges();
                    break;
                case RecordEntity.EntityType.Url:
                    Contact.NormalProperty website = new Contact.NormalProperty((ContactRecord.NormalPropertyRecord)propertyRecord);
                    ownerContact.Websites.ListAdd(website);
                    website.AcceptChanges();
                    break;
                case RecordEntity.EntityType.StreetAddress:
                    Contact.AddressProperty address = new Contact.AddressProperty((ContactRecord.AddressPropertyRecord)propertyRecord);
                    ownerContact.Addresses.ListAdd(address);
                    address.AcceptChanges();
                    break;
                case RecordEntity.EntityType.IM:
                    Contact.IMAddressProperty im = new Contact.IMAddressProperty((ContactRecord.IMAddressPropertyRecord)propertyRecord);
                    ownerContact.IMAddresses.ListAdd(im);
                    im.AcceptChanges();
                    break;
                case RecordEntity.EntityType.Date:
                    Contact.DateProperty date = new Contact.DateProperty((ContactRecord.DatePropertyRecord)propertyRecord);
                    ownerContact.Dates.ListAdd(date);
                    date.AcceptChanges();
                    break;
                case RecordEntity.EntityType.RelatedName:
                    Contact.NormalProperty related = new Contact.NormalProperty((ContactRecord.NormalPropertyRecord)propertyRecord);
                    ownerContact.RelatedNames.ListAdd(related);
                    related.AcceptChanges();
                    break;
                // Social profiles reuse the IM address property type.
                case RecordEntity.EntityType.SocialProfile:
                    Contact.IMAddressProperty profile = new Contact.IMAddressProperty((ContactRecord.IMAddressPropertyRecord)propertyRecord);
                    ownerContact.SocialProfiles.ListAdd(profile);
                    profile.AcceptChanges();
                    break;
            }
        }
    }
}
