/*
 * Pushes a batch of contact and group changes to the device over a mobile-sync contacts session in
 * two rounds. AddTasks files each ContactSaveTask under its item's key, and OnWork opens a session
 * in which DoSync first sends the main records (contacts plus the groups whose membership they
 * changed), then the changed per-contact properties. The device may answer a round with a map from
 * old record keys to new ones, which the callbacks apply before firing each save task's completion
 * and accepting changes. OnCompleted fires completion on every collected task once more at the
 * end. InitContactRecord folds notes, organizations, nickname and birthday into the contact record
 * before it is sent.
 */
namespace ZALRELIN.Device.IOS.Contacts
{
    using System;
    using System.Collections.Generic;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Serialization;

    internal class ContactSyncModifyTask : MobileSyncTask
    {
        private ContactManager owner;
        /// <summary>
        /// Every task passed to AddTasks, in order, including those whose key was already present;
        /// OnCompleted fires all of them.
        /// </summary>
        private List<ContactSaveTask> saveTasks = new List<ContactSaveTask>();
        /// <summary>
        /// One record per contact Key; the first contact queued for a key wins.
        /// </summary>
        private Dictionary<string, ContactModifyRecord> contacts = new Dictionary<string, ContactModifyRecord>();
        /// <summary>
        /// One record per group Key; groups added from AddContactEntities have a null save task, so
        /// only groups that came through AddTasks get per-item completion from the callbacks.
        /// </summary>
        private Dictionary<string, GroupModifyRecord> groups = new Dictionary<string, GroupModifyRecord>();

        public ContactSyncModifyTask(ContactManager owner, SyncCompletedHandler complted, object userState)
            : base(owner.Device.BaseDevice, complted, userState)
        {
            this.owner = owner;
        }

        public void AddContacts(Contact item, ContactSaveTask task)
        {
            // A later item with the same key is ignored here, although its task is still in
            // saveTasks.
            if (!contacts.ContainsKey(item.Key))
                contacts.Add(item.Key, new ContactModifyRecord(item, task));
        }

        public void AddGroups(ContactGroup item, ContactSaveTask task)
        {
            if (!groups.ContainsKey(item.Key))
                groups.Add(item.Key, new GroupModifyRecord(item, task));
        }

        public void AddTasks(ICollection<ContactSaveTask> tasks)
        {
            foreach (var task in tasks)
            {
                saveTasks.Add(task);
                // Items that are neither Contact nor ContactGroup stay only in saveTasks, so they
                // get just the final completion from OnCompleted.
                if (task.DataItem is Contact)
                {
                    this.AddContacts((Contact)task.DataItem, task);
                }
                else if (task.DataItem is ContactGroup)
                {
                    this.AddGroups((ContactGroup)task.DataItem, task
                        );
                }
            }
        }

        protected override bool OnWork(object workUserState)
        {
            bool success = false;

            MobileSyncService syncService = this.SyncService;
            using (MobileSyncSession session = syncService.NewContactsSession)
            {
                // The session stays open for both rounds and is disposed when the using block
                // ends.
                success = this.DoSync(syncService, session);
            }

            // base.OnWork runs only if DoSync succeeded.
            return success && base.OnWork(workUserState);
        }

        private bool DoSync(MobileSyncService syncService, MobileSyncSession session)
        {
            bool success = false;
            var nsmain = GetMainEntities();
            // Both rounds are sent only when at least one main entity exists; otherwise success
            // stays false.
            if (nsmain.Count > 0)
            {
                MobileSyncTask.RequestTask mainTask = new MobileSyncTask.RequestTask(syncService
                    , session.GetProcessChangesMessage(nsmain)
                    , OnSaveContact, null);
                success = base.ExecuteTask(mainTask);
                if (success)
                {
                    // Built after the main round, so the properties take the contact keys as they
                    // stand after remapping.
                    var nsprop = GetPropEntities();
                    if (nsprop.Count > 0)
                    {
                        var array = session.GetProcessChangesMessage(nsprop);
                        MobileSyncTask.RequestTask propTask = new MobileSyncTask.RequestTask(syncService, array, OnSaveProps, null);
                        success = base.ExecuteTask(propTask);
                    }
                    else
                        success = true;
                }
            }
            return success;
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            // Fires every collected task with the final event args before the base completion,
            // whether or not a callback has already completed it.
            foreach (var task in this.saveTasks)
                task.FireCompleted(e);

            base.OnCompleted(e);
        }

        /// <summary>
        /// Handles the main round's reply. On success, an array reply whose first element matches
        /// SDMessageRemapRecordIdentifiers, ignoring case, carries its payload at index 2: either a
        /// dictionary of old to new keys, applied to contacts and then groups, or the
        /// empty-parameter marker string, on which contacts and groups whose queued state was
        /// Removed are completed with true. On failure, only CompletedStatus is taken from the
        /// event.
        /// </summary>
        private void OnSaveContact(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                NSPropertyList result = e.SyncResult as NSPropertyList;
                if (result != null)
                {
                    if (result.ContectType == NSDataType.Array)
                    {
                        var array = result.ContentArray;
                        // The payload sits at index 2, so at least three elements are required
                        // before it is read.
                        if (array.Count > 2 && string.Equals(array[0].ToString(), "SDMessageRemapRecordIdentifiers", StringComparison.CurrentCultureIgnoreCase))
                        {
                            NSDictionary remapDict = array[2] as NSDictionary;
                            if (remapDict != null)
                            {
                                this.RemapContacts(remapDict);
                                this.RemapGroups(remapDict);
                            }
                            else if (array[2] as string == "___EmptyParameterString___")
                            {
                                foreach (var item in contacts)
                                {
                                    // This checks the state captured when the record was queued,
                                    // not the item's current state.
                                    if (item.Value.ItemState == DataItemState.Removed)
                                        item.Value.SaveTask.FireCompleted(true);
                                }

                                foreach (var item in groups)
                                {
                                    if (item.Value.ItemState == DataItemState.Removed)
                                        item.Value.SaveTask.FireCompleted(true);
                                }
                            }
                        }
                    }

                    // Contacts that still have changes and were not added are completed with true
                    // and accepted here, with or without a map; added contacts are completed only
                    // through RemapContacts.
                    foreach (var item in contacts)
                    {
                        var contact = item.Value.Contact;
                        if (contact.HasChange && contact.ItemState != DataItemState.Added)
                        {
                            if (item.Value.SaveTask != null)
                                item.Value.SaveTask.FireCompleted(true);

                            contact.Groups.AcceptChanges();
                            contact.AcceptChanges();
                        }
                    }

                    // So are modified and removed groups (with a map, RemapGroups has already
                    // accepted them).
                    foreach (var item in groups)
                    {
                        var group = item.Value.Group;
                        if (group.HasChange && group.ItemState != DataItemState.Added)
                        {
                            if (item.Value.SaveTask != null)
                                item.Value.SaveTask.FireCompleted(true);

                            group.AcceptChanges();
                        }
                    }
                }
            }
            else
                this.CompletedStatus = e.Status;
        }

        /// <summary>
        /// Handles the property round's reply. On success, a remap dictionary gives added
        /// properties of each contact their new keys, and then every property collection of every
        /// collected contact is accepted, whether or not anything was remapped. On failure,
        /// SyncResult is taken from the event.
        /// </summary>
        private void OnSaveProps(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                NSPropertyList result = e.SyncResult as NSPropertyList;
                if (result != null)
                {
                    if (result.ContectType == NSDataType.Array)
                    {
                        var array = result.ContentArray;
                        // Same reply shape as the main round: the remap payload must be at index
                        // 2.
                        if (array.Count > 2 && string.Equals(array[0].ToString(), "SDMessageRemapRecordIdentifiers", StringComparison.CurrentCultureIgnoreCase))
                        {
                            NSDictionary remapDict = array[2] as NSDictionary;
                            if (remapDict != null)
                            {
                                this.RemapProps(remapDict);
                            }
                        }
                    }

                    foreach (var item in contacts)
                    {
                        var contact = item.Value.Contact;

                        contact.Emails.AcceptChanges();
                        contact.PhoneNumbers.AcceptChanges();
                        contact.IMAddresses.AcceptChanges();
                        contact.Addresses.AcceptChanges();
                        contact.Websites.AcceptChanges();
                        contact.Dates.AcceptChanges();
                        contact.Notes.AcceptChanges();
                        contact.Groups.AcceptChanges();
                        contact.RelatedNames.AcceptChanges();
                        contact.SocialProfiles.AcceptChanges();
                    }
                }
            }
            else
                this.SyncResult = e.Result;
        }

        /// <summary>
        /// Gives each added contact its new key from the map and completes its save task with the
        /// outcome. When the key changed, every group listed in the contact's Groups swaps the old
        /// key for the new one in MemberIds; for example, a contact mapped from k1 to k2 leaves its
        /// groups listing k2 instead of k1. Only contacts whose remap succeeded are accepted, so a
        /// failed added contact keeps its pending changes.
        /// </summary>
        private void RemapContacts(NSDictionary remapDict)
        {
            foreach (var item in contacts)
            {
                var contact = item.Value.Contact;
                string oldkey = contact.Record.Key;
                bool success = this.Remap(contact, contact.Record, remapDict, item.Value.SaveTask);

                if (item.Value.SaveTask != null)
                    item.Value.SaveTask.FireCompleted(success);

                if (success)
                {
                    if (oldkey != contact.Record.Key)
                    {
                        if (contact.Groups != null && contact.Groups.Count > 0)
                        {
                            foreach (IContactGroupProperty g in contact.Groups)
                            {
                                // Groups that cannot be found, or that have no member list, are
                                // skipped.
                                ContactGroup group = owner.Groups.Find(g.GroupId);
                                if (group != null && group.MemberIds != null)
                                {
                                    group.MemberIds.Remove(oldkey);
                                    group.MemberIds.Add(contact.Record.Key);
                                }
                            }
                        }
                    }

                    contact.Groups.AcceptChanges();
                    contact.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Same as RemapContacts for groups, without any membership bookkeeping: each save task
        /// gets the remap outcome, and only successful groups are accepted.
        /// </summary>
        private void RemapGroups(NSDictionary remapDict)
        {
            foreach (var item in groups)
            {
                var group = item.Value.Group;

                bool success = this.Remap(group, group.Record, remapDict, item.Value.SaveTask);

                if (item.Value.SaveTask != null)
                    item.Value.SaveTask.FireCompleted(success);

                if (success)
                    group.AcceptChanges();
            }
        }

        /// <summary>
        /// Remaps the keys of added properties in every property collection of every collected
        /// contact; the per-item results are not used.
        /// </summary>
        private void RemapProps(NSDictionary remapDict)
        {
            foreach (var item in contacts)
            {
                var contact = item.Value.Contact;

                this.Remap(contact.Emails, remapDict);
                this.Remap(contact.PhoneNumbers, remapDict);
                this.Remap(contact.IMAddresses, remapDict);
                this.Remap(contact.Addresses, remapDict);
                this.Remap(contact.Websites, remapDict);
                this.Remap(contact.Dates, remapDict);
                this.Remap(contact.Notes, remapDict);
                this.Remap(contact.Groups, remapDict);
                this.Remap(contact.RelatedNames, remapDict);
                this.Remap(contact.SocialProfiles, remapDict);
            }
        }

        /// <summary>
        /// Only items in the Added state need a new key: their current key is looked up in the map,
        /// with an empty string as the default, and a non-empty value other than "-1" replaces the
        /// key and yields true. For example, key "7" mapped to "315" becomes "315" and returns
        /// true, while a key mapped to "-1" or absent keeps its key and returns false. Items in any
        /// other state return true without a lookup.
        /// </summary>
        private bool Remap(IDataItem dataItem, IEntityRecord entity, NSDictionary remapDict, ContactSaveTask task)
        {
            bool success = false;
            if (dataItem.ItemState == DataItemState.Added)
            {
                string newKey = remapDict.TryGetValue(entity.Key, string.Empty);

                if (!String.IsNullOrEmpty(newKey) && newKey != "-1")
                {
                    entity.Key = newKey;
                    success = true;
                }
                else if (task != null)
                    success = false;
            }
            else
                success = true;

            return success;
        }
        private void Remap(IDataItemList items, NSDictionary remapDict)
        {
            // Each property record is remapped without a save task, and the boolean results are
            // discarded.
            foreach (IDataItem item in items)
                this.Remap(item, (IEntityRecord)item.Record, remapDict, null);
        }

        /// <summary>
        /// Prepares the contact record and adds the contact's main entity. It then copies each
        /// changed group membership onto the affected groups' MemberIds and queues those groups,
        /// without a save task, so they are sent in the same round.
        /// </summary>
        private void AddContactEntities(NSDictionary entities, Contact contact)
        {
            InitContactRecord(contact);
            var mentity = RecordEntity.SetEntity(contact, RecordEntity.EntityType.Contact);
            // On OS major version 13 or later, a removed contact is sent as "SSync/C/" plus its
            // Guid, or as its own key when it has no Guid, instead of the full entity value.
            if (owner.Device.DeviceInfo.OSVersionCode.Major >= 13 && contact.ItemState == DataItemState.Removed)
            {
                if (!String.IsNullOrEmpty(contact.Guid))
                    entities.Add(mentity.Key, "SSync/C/" + contact.Guid);
                else
                    entities.Add(mentity.Key, mentity.Key);
            }
            else
                entities.Add(mentity.Key, mentity.Value);

            string key = contact.Key;
            foreach (Contact.GroupProperty item in contact.Groups.GetChanges())
            {
                // Each membership is stamped with the contact's current key before the groups are
                // updated.
                item.OwnerId = key;
                switch (item.ItemState)
                {
                    // Groups that Find cannot resolve are skipped in every case below.
                    case DataItemState.Added:
                        {
                            var newGroup = owner.Groups.Find(item.GroupId);
                            if (newGroup != null)
                            {
                                newGroup.BeginEdit();
                                newGroup.MemberIds.Add(key);
                                newGroup.EndEdit();
                                this.AddGroups(newGroup, null);
                            }
                        }
                        break;
                    case DataItemState.Removed:
                        {
                            var oldGroup = owner.Groups.Find(item.OriginalRecord.GroupId);
                            if (oldGroup != null)
                            {
                                oldGroup.BeginEdit();
                                oldGroup.MemberIds.Remove(key);
                                oldGroup.EndEdit();
                                this.AddGroups(oldGroup, null);
                            }
                        }
                        break;
                    // A modified membership moves the contact: its key is removed from the
                    // original group and added to the current one, so a move from G1 to G2 leaves
                    // G1 without the key and G2 with it, and both groups are queued.
                    case DataItemState.Modified:
                        {
                            var oldGroup = owner.Groups.Find(item.OriginalRecord.GroupId);
                            if (oldGroup != null)
                            {
                                oldGroup.BeginEdit();
                                oldGroup.MemberIds.Remove(key);
                                oldGroup.EndEdit();
                                this.AddGroups(oldGroup, null);
                            }

                            var newGroup = owner.Groups.Find(item.GroupId);
                            if (newGroup != null)
                            {
                                newGroup.BeginEdit();
                                newGroup.MemberIds.Add(key);
                                newGroup.EndEdit();
                                this.AddGroups(newGroup, null);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Adds one entity per changed property in each collection, stamping OwnerId with the
        /// contact's current key. Because this runs after the main round, that key is the remapped
        /// one.
        /// </summary>
        private void AddPropEntities(NSDictionary entities, Contact contact)
        {
            KeyValuePair<string, object> propEntity;
            foreach (Contact.NormalProperty item in contact.PhoneNumbers.GetChanges())
            {
                item.OwnerId = contact.Key;
                propEntity = RecordEntity.SetEntity(item, RecordEntity.EntityType.PhoneNumber);
                entities.Add(propEntity.Key, propEntity.Value);
            }
            foreach (Contact.NormalProperty item in contact.Emails.GetChanges())
            {
                item.OwnerId = contact.Key;
                propEntity = RecordEntity.SetEntity(item, RecordEntity.EntityType.EmailAddress);
                entities.Add(propEntity.Key, propEntity.Value);
            }
            foreach (Contact.NormalProperty item in contact.Websites.GetChanges())
            {
                item.OwnerId = contact.Key;
                propEntity = RecordEntity.SetEntity(item, RecordEntity.EntityType.Url);
                entities.Add(propEntity.Key, propEntity.Value);
            }
            foreach (Contact.AddressProperty item in contact.Addresses.GetChanges())
            {
                item.OwnerId = contact.Key;
                propEntity = RecordEntity.SetEntity(item, RecordEntity.EntityType.StreetAddress);
                entities.Add(propEntity.Key, propEntity.Value);
            }

            foreach (Contact.IMAddressProperty item in contact.IMAddresses.GetChanges())
            {
                item.OwnerId = contact.Key;
                propEntity = RecordEntity.SetEntity(item, RecordEntity.EntityType.IM);
                entities.Add(propEntity.Key, propEntity.Value);
            }

            foreach (Contact.DateProperty item in contact.Dates.GetChanges())
            {
                // Dates flagged IsBirthDay are left out; InitBirthday has already copied that date
                // into the contact record.
                if (!item.IsBirthDay)
                {
                    item.OwnerId = contact.Key;
                    propEntity = RecordEntity.SetEntity(item, RecordEntity.EntityType.Date);
                    entities.Add(propEntity.Key, propEntity.Value);
                }
            }

            foreach (Contact.NormalProperty item in contact.RelatedNames.GetChanges())
            {
                item.OwnerId = contact.Key;
                propEntity = RecordEntity.SetEntity(item, RecordEntity.EntityType.RelatedName);
                entities.Add(propEntity.Key, propEntity.Value);
            }

            foreach (Contact.IMAddressProperty item in contact.SocialProfiles.GetChanges())
            {
                item.OwnerId = contact.Key;
                propEntity = RecordEntity.SetEntity(item, RecordEntity.EntityType.SocialProfile);
                entities.Add(propEntity.Key, propEntity.Value);
            }
        }

        /// <summary>
        /// Empty keys are skipped, and assigning through the indexer replaces an entity key that is
        /// already present instead of adding it twice.
        /// </summary>
        private void AddGroupEntities(NSDictionary entities, ContactGroup group)
        {
            var mentity = RecordEntity.SetEntity(group, RecordEntity.EntityType.Group);
            if (!String.IsNullOrEmpty(mentity.Key))
                entities[mentity.Key] = mentity.Value;
        }


        /// <summary>
        /// Contacts must come first: AddContactEntities can add groups to the groups dictionary,
        /// and the group loop below then sends them in the same round.
        /// </summary>
        private NSDictionary GetMainEntities()
        {
            NSDictionary nsmain = new NSDictionary();
            foreach (var item in contacts)
            {
                this.AddContactEntities(nsmain, item.Value.Contact);
            }

            foreach (var item in groups)
            {
                this.AddGroupEntities(nsmain, item.Value.Group);
            }
            return nsmain;
        }

        /// <summary>
        /// Contacts without property changes add nothing, so the result can be empty.
        /// </summary>
        private NSDictionary GetPropEntities()
        {
            NSDictionary nsprop = new NSDictionary();
            foreach (var item in contacts)
            {
                this.AddPropEntities(nsprop, item.Value.Contact);
            }
            return nsprop;
        }

        /// <summary>
        /// The order matters: InitContactNote rebuilds Record.notes, and InitContactOrg then
        /// appends extra organizations to it. Reversing them could let the notes rebuild discard
        /// the organization lines.
        /// </summary>
        internal static void InitContactRecord(Contact contact)
        {
            InitContactNote(contact);
            InitContactOrg(contact);
            InitNickName(contact);
            InitBirthday(contact);
        }

        /// <summary>
        /// Runs only when the dates list changed. It clears the record birthday to
        /// DateTime.MinValue, then takes the first non-removed date whose Name equals "11", copies
        /// its Value into the record and flags it IsBirthDay. With no such date, the birthday stays
        /// MinValue.
        /// </summary>
        private static void InitBirthday(Contact contact)
        {
            if (contact.Dates.Modified)
            {
                bool hasBirtyDay = false;
                contact.Record.birthday = DateTime.MinValue;
                foreach (Contact.DateProperty item in contact.Dates)
                {
                    switch (item.ItemState)
                    {
                        case DataItemState.Unchanged:
                        case DataItemState.Added:
                        case DataItemState.Modified:
                            if (string.Equals(item.Name, 11.ToString()))
                            {
                                contact.Record.birthday = item.Value;
                                item.IsBirthDay = true;
                                hasBirtyDay = true;
                            }
                            break;
                    }

                    if (hasBirtyDay)
                        break;
                }
            }
        }

        /// <summary>
        /// Runs only when the nickname list changed. The first non-removed nickname becomes
        /// Record.nickname; when none is left, the nickname stays empty.
        /// </summary>
        private static void InitNickName(Contact contact)
        {
            if (contact.NickNames.Modified)
            {
                bool hasNickName = false;
                contact.Record.nickname = string.Empty;
                foreach (IContactStringProperty item in contact.NickNames)
                {
                    switch (item.ItemState)
                    {
                        case DataItemState.Unchanged:
                        case DataItemState.Added:
                        case DataItemState.Modified:
                            {
                                contact.Record.nickname = item.Value;
                                hasNickName = true;
                            }
                            break;
                    }

                    if (hasNickName)
                        break;
                }
            }
        }
        /// <summary>
        /// Runs only when the organization list changed. The first non-removed organization fills
        /// jobtitle, companyname and department. Each later non-removed one is appended to notes on
        /// a new line as Title, then "_Job", "_Department" and "_Company" for whichever parts are
        /// present; for example, Title X with Company Y appends "X_Y". A removed organization met
        /// before any kept one clears the three fields.
        /// </summary>
        private static void InitContactOrg(Contact contact)
        {
            if (contact.Organizations.Modified)
            {
                bool hasOrg = false;
                foreach (IOrganizationProperty item in contact.Organizations)
                {
                    if (hasOrg)
                    {
                        if (item.ItemState != DataItemState.Removed)
                        {
                            contact.Record.notes += Environment.NewLine;
                            if (!String.IsNullOrEmpty(item.Title))
                                contact.Record.notes += item.Title;
                            if (!String.IsNullOrEmpty(item.Job))
                                contact.Record.notes += "_" + item.Job;
                            if (!String.IsNullOrEmpty(item.Department))
                                contact.Record.notes += "_" + item.Department;
                            if (!String.IsNullOrEmpty(item.Company))
                                contact.Record.notes += "_" + item.Company;
                        }
                        continue;
                    }

                    switch (item.ItemState)
                    {
                        case DataItemState.Unchanged:
                        case DataItemState.Added:
                        case DataItemState.Modified:
                            // Title A with Job B gives "A(B)"; with only a Title the jobtitle is
                            // A; otherwise it is the Job, which may be empty.
                            if (!string.IsNullOrEmpty(item.Title) && !string.IsNullOrEmpty(item.Job)) { 
                                contact.Record.jobtitle = string.Format("{0}({1})", item.Title, item.Job);
                            }else if (!string.IsNullOrEmpty(item.Title))
                            {
                                contact.Record.jobtitle = item.Title;
                            }
                            else
                            {
                                contact.Record.jobtitle = item.Job;
                            }

                            contact.Record.companyname = item.Company;
                            contact.Record.department = item.Department;
                            hasOrg = true;
                            break;
                        case DataItemState.Removed:
                            contact.Record.companyname = string.Empty;
                            contact.Record.department = string.Empty;
                            contact.Record.jobtitle = string.Empty;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the notes list changed. It resets Record.notes to a single space, then
        /// joins all non-removed notes, each followed by Environment.NewLine, and stores the result
        /// cut to at most 65536 characters. When every note is removed, the single space remains.
        /// </summary>
        private static void InitContactNote(Contact contact)
        {
            if (contact.Notes.Modified)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                contact.Record.notes = " ";
                foreach (IContactStringProperty item in contact.Notes)
                {
                    switch (item.ItemState)
                    {
                        case DataItemState.Unchanged:
                        case DataItemState.Added:
                        case DataItemState.Modified:
                            sb.AppendLine(item.Value);
                            break;
                    }
                }

                if (sb.Length > 0)
                    contact.Record.notes = sb.ToString(0, Math.Min(sb.Length, 65536));
            }
        }

        /// <summary>
        /// Pairs a contact with its save task, null when none, and a snapshot of its ItemState
        /// taken when it was queued; the empty-marker branch of OnSaveContact reads this snapshot.
        /// </summary>
        private class ContactModifyRecord
        {
            public Contact Contact;
            public DataItemState ItemState;
            public ContactSaveTask SaveTask;
            public ContactModifyRecord(Contact dataItem, ContactSaveTask saveTask)
            {
                Contact = dataItem;
                ItemState = dataItem.ItemState;
                SaveTask = saveTask;
            }
        }

        /// <summary>
        /// Group counterpart of ContactModifyRecord, holding the group, its queued ItemState and
        /// its save task, which may be null.
        /// </summary>
        private class GroupModifyRecord
        {
            public ContactGroup Group;
            public DataItemState ItemState;
            public ContactSaveTask SaveTask;
            public GroupModifyRecord(ContactGroup dataItem, ContactSaveTask saveTask)
            {
                Group = dataItem;
                ItemState = dataItem.ItemState;
                SaveTask = saveTask;
            }
        }
    }
}
