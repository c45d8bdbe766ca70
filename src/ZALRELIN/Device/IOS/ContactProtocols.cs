/*
 * Exchanges contact data as plist NSArray commands and replies. ContactTaskBase writes a task's
 * Command into the outgoing XmlDocument and, when the send succeeded, parses the reply into an
 * NSArray for the subclass to read. MainQueryTask turns the reply's record dictionary into
 * ContactRecord and GroupRecord lists, while FinishQueryTask only sends its command.
 * ContactModifyTask works in the other direction. It folds a Contact's note, organization,
 * nickname and birthday lists into fields of its main record, then queues record changes into two
 * BaseRecordsModifyTask batches: one creates a new contact and its group memberships, the other
 * carries everything else. When the creation batch completes, group member lists that still hold
 * the new contact's KeyAdd are rewritten to its Id.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using ZALRELIN.Serialization;
using System.Collections;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// Base for contact tasks that send one fixed command. Subclasses supply Command and may
    /// override OnReceived(NSArray) to read the parsed reply.
    /// </summary>
    public abstract class ContactTaskBase : SendTask
    {
        public ContactTaskBase(object asyncState) : base(asyncState) { }
        protected override void OnReceived(XmlDocument doc)
        {
            // The reply is parsed only when SyncResult is already Success. Otherwise the NSArray
            // hook is never called and the reply document is ignored.
            if (SyncResult == SyncResult.Success)
            {
                NSArray array = new NSArray(doc);
                OnReceived(array);
            }
        }
        /// <summary>
        /// Hook for the parsed reply. The default does nothing, so a task that only needs to send
        /// its command can leave it as is.
        /// </summary>
        protected virtual void OnReceived(NSArray array)
        {
        }
        protected abstract NSArray Command { get; }

        /// <summary>
        /// The outgoing document comes wholly from the subclass's Command property, written as a
        /// plist.
        /// </summary>
        protected override void OnGetCmdData(XmlDocument doc)
        {
            this.Command.SaveAsPlist(doc);
        }
    }

    /// <summary>
    /// Base for queries whose reply must carry an expected marker before the task counts as
    /// successful.
    /// </summary>
    public abstract class QueryTask : ContactTaskBase
    {
        public QueryTask() : base(null) { }
        public QueryTask(object userState) : base(userState) { }
        protected override void OnReceived(NSArray array)
        {
            // A reply is accepted only if it has at least five elements and element 4 equals
            // ContactProtocols.EmptyParameterString. A null or shorter array, or any other value
            // at that position, sets SyncResult to Failure.
            if (array != null && array.Count >= 5 && string.Equals((string)array[4], ContactProtocols.EmptyParameterString))
            {
                SyncResult = SyncResult.Success;
                // Tasks derived further, such as MainQueryTask, override this and read the reply
                // themselves.
                base.OnReceived(array);
            }
            else
            {
                SyncResult = SyncResult.Failure;
            }
        }
    }

    /// <summary>
    /// Sends MainQueryCmd and collects the contact and group records found in the reply.
    /// </summary>
    public class MainQueryTask : QueryTask
    {
        int mSize = 0;
        /// <summary>
        /// The lists are filled during OnReceived and returned as they are by Contacts and Groups.
        /// New entries are appended, so nothing here clears earlier results.
        /// </summary>
        List<ContactRecord> mContacts = new List<ContactRecord>();
        List<GroupRecord> mGroups = new List<GroupRecord>();

        public MainQueryTask(object userState) : base(userState) { }

        protected override NSArray Command
        {
            get { return ContactProtocols.MainQueryCmd; }
        }

        public List<ContactRecord> Contacts
        {
            get { return mContacts; }
        }
        public List<GroupRecord> Groups
        {
            get { return mGroups; }
        }
        public int Size
        {
            get { return mSize; }
        }

        protected override void OnReceived(NSArray array)
        {
            if (SyncResult == SyncResult.Success)
            {
                // Element 2 of the reply is read as a dictionary keyed by record id. If it is
                // missing or is not an NSDictionary, both lists stay empty.
                NSDictionary dict = array[2] as NSDictionary;
                if (dict != null)
                {
                    foreach (KeyValuePair<string, object> entry in dict)
                    {
                        string id = entry.Key;
                        // Each value is cast to NSDictionary. Its entity-name entry chooses the
                        // record kind through ContactProtocols.GetRecordType, and any kind other
                        // than Contact or Group is skipped.
                        NSDictionary record = (NSDictionary)entry.Value;
                        ContactRecordType type = ContactProtocols.GetRecordType((string)record[ContactProtocols.RecordEntityNameKey]);
                        switch (type)
                        {
                            case ContactRecordType.Contact:
                                ContactRecord contact = new ContactRecord();
                                contact.FromNode(id, record);
                                mContacts.Add(contact);
                                break;
                            case ContactRecordType.Group:
                                GroupRecord group = new GroupRecord();
                                group.FromNode(id, record);
                                mGroups.Add(group);
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends FinishCmd. It derives from ContactTaskBase directly and keeps the empty NSArray hook,
    /// so the reply is neither checked for the QueryTask marker nor read.
    /// </summary>
    public class FinishQueryTask : ContactTaskBase
    {
        public FinishQueryTask() : base(null) { }
        public FinishQueryTask(object userState) : base(userState) { }

        protected override NSArray Command
        {
            get { return ContactProtocols.FinishCmd; }
        }
    }

    /// <summary>
    /// Turns one edited Contact into record changes sent as up to two BaseRecordsModifyTask batches
    /// inside a MultiSendTask.
    /// </summary>
    public class ContactModifyTask : MultiSendTask
    {
        /// <summary>
        /// These are kept for ContactTask_Complete, which runs after the constructor has returned.
        /// </summary>
        Contact mContact;
        ContactGroupList mGroups;
        public ContactModifyTask(Contact contact, ContactGroupList groups, object userState) : base((SyncCompletedHandler)null, userState)
        {
            if (contact == null)
            {
                throw new ArgumentNullException("contact");
            }
            if (groups == null)
            {
                throw new ArgumentNullException("groups");
            }
            mContact = contact;
            mGroups = groups;
            // This runs before anything is queued. It writes list data into contact.Record, so the
            // record queued below already carries the folded note, organization, nickname and
            // birthday values.
            RemoveReadOnlyInfo(contact);
            // id becomes the owner key on every property record and the entry placed in group
            // member lists. For a new contact it is the KeyAdd; otherwise it is Record.id as text.
            string id = string.Empty;
            BaseRecordsModifyTask contactTask = new BaseRecordsModifyTask();
            BaseRecordsModifyTask infoTask = new BaseRecordsModifyTask();
            switch (contact.ItemState)
            {
                // A new contact and its group memberships go into contactTask. Its properties go
                // into infoTask and, at this point, still name KeyAdd as their owner.
                case DataItemState.Added:
                    contactTask.AddRecord(DataItemState.Added, contact.Record);
                    id = contact.Record.KeyAdd;
                    CreatePropertyGroupTask(contact.Groups, groups, contactTask, id);
                    break;
                // An existing contact, whether modified or deleted, shares infoTask with its
                // property and group changes.
                case DataItemState.Modified:
                    infoTask.AddRecord(DataItemState.Modified, contact.Record);
                    id = contact.Record.id.ToString();
                    CreatePropertyGroupTask(contact.Groups, groups, infoTask, id);
                    break;
                case DataItemState.Deleted:
                    infoTask.AddRecord(DataItemState.Deleted, contact.Record);
                    id = contact.Record.id.ToString();
                    CreatePropertyGroupTask(contact.Groups, groups, infoTask, id);
                    break;
                // Any other state, Unchanged included, throws. Only contacts with a pending add,
                // edit or delete can be passed in.
                default:
                    throw new InvalidOperationException();
            }

            // Each list is stamped with its own record type. Dates go through CreateDateTask
            // because the birthday lives in the contact record rather than as a date record.
            CreatePropertyTask(contact.Emails, infoTask, ContactRecordType.EmailAddress, id);
            CreatePropertyTask(contact.PhoneNumbers, infoTask, ContactRecordType.PhoneNumber, id);
            CreatePropertyTask(contact.IMAddresses, infoTask, ContactRecordType.IM, id);
            CreatePropertyTask(contact.Addresses, infoTask, ContactRecordType.StreetAddress, id);
            CreatePropertyTask(contact.Websites, infoTask, ContactRecordType.Url, id);
            CreateDateTask(contact.Dates, infoTask, ContactRecordType.Date, id);

            // Empty batches are not added. contactTask is added before infoTask, and only
            // contactTask gets the handler that fixes group member ids.
            if (contactTask.Count > 0)
            {
                Add(contactTask);
                contactTask.Complete += new EventHandler(ContactTask_Complete);
            }
            if (infoTask.Count > 0)
            {
                Add(infoTask);
            }
        }

        /// <summary>
        /// Replaces every group member entry equal to the contact's KeyAdd with the string form of
        /// its Id. AcceptChanges sits inside the member loop, so it runs once per member and not at
        /// all for a group with no members.
        /// </summary>
        void ContactTask_Complete(object sender, EventArgs e)
        {
            foreach (ContactGroup group in mGroups)
            {
                for (int i = 0; i < group.MemberIds.Count; i++)
                {
                    string id = group.MemberIds[i];
                    if (string.Equals(id, mContact.KeyAdd))
                    {
                        group.MemberIds[i] = mContact.Id.ToString();
                    }
                    group.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// The order matters. RemoveNoteInfo rebuilds Record.note before RemoveOrganizationInfo
        /// appends the extra organizations to it; handling notes afterwards would overwrite those
        /// lines. Each step acts only when its own list is Modified.
        /// </summary>
        internal static void RemoveReadOnlyInfo(Contact contact)
        {
            RemoveNoteInfo(contact);
            RemoveOrganizationInfo(contact);
            RemoveNickNameInfo(contact); 
            RemoveBirthdayInfo(contact);
        }

        /// <summary>
        /// The birthday is held in Record.birthday and hasBirthday rather than as a date record.
        /// hasBirthday is cleared first; then the first non-deleted date named birthday sets both
        /// fields and ends the loop. If there is none, hasBirthday stays false.
        /// </summary>
        static void RemoveBirthdayInfo(Contact contact)
        {
            if (contact.Dates.Modified)
            {
                bool has = false;
                contact.Record.hasBirthday = false;
                foreach (ContactDateProperty item in contact.Dates)
                {
                    switch (item.ItemState)
                    {
                        case DataItemState.Added:
                        case DataItemState.Modified:
                        case DataItemState.Unchanged:
                            {
                                if (string.Equals(item.Name, ContactDateFlags.birthday.ToString()))
                                {
                                    contact.Record.birthday = item.Value;
                                    contact.Record.hasBirthday = true;
                                    has = true;
                                }
                            }
                            break;
                    }
                    if (has)
                    {
                        break;
                    }
                }
            }
        }

        static void RemoveNickNameInfo(Contact contact)
        {
            if (contact.NickNames.Modified)
            {
                bool has = false;
                // The nickname is cleared first, so a list whose items are all deleted ends with
                // an empty nickname.
                contact.Record.nickname = string.Empty;
                foreach (StringProperty item in contact.NickNames)
                {
                    switch (item.ItemState)
                    {
                        case DataItemState.Added:
                        case DataItemState.Modified:
                        case DataItemState.Unchanged:
                            {
                                // Only the first non-deleted nickname is kept. If all are deleted,
                                // the nickname is left cleared.
                                contact.Record.nickname = item.Value;
                                has = true;
                            }
                            break;
                    }
                    if (has)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The first non-deleted organization fills jobTitle, company and department, and any
        /// deleted items met before it clear those three fields. Each later non-deleted
        /// organization is appended to Record.note as a new line, and deleted ones after the first
        /// are ignored.
        /// </summary>
        static void RemoveOrganizationInfo(Contact contact)
        {
            if (contact.Organizations.Modified)
            {
                bool has = false;
                foreach (OrganizationProperty item in contact.Organizations)
                {
                    if (has)
                    {
                        if (item.ItemState != DataItemState.Deleted)
                        {
                            // The parts are joined with underscores. For example, Title Head, Job
                            // Sales and Department East give the line Head_Sales_East. With no
                            // Title the line starts with an underscore, as in _Sales.
                            contact.Record.note += "\n";
                            if (!string.IsNullOrEmpty(item.Title))
                            {
                                contact.Record.note += item.Title;
                            }
                            if (!string.IsNullOrEmpty(item.Job))
                            {
                                contact.Record.note += "_" + item.Job;
                            }
                            if (!string.IsNullOrEmpty(item.Department))
                            {
                                contact.Record.note += "_" + item.Department;
                            }
                            if (!string.IsNullOrEmpty(item.Company))
                            {
                                contact.Record.note += "_" + item.Company;
                            }
                        }
                    }
                    else
                    {
                        switch (item.ItemState)
                        {
                            case DataItemState.Added:
                            case DataItemState.Modified:
                            case DataItemState.Unchanged:
                                {
                                    if (!string.IsNullOrEmpty(item.Title))
                                    {
                                        // Title Head with Job Sales gives jobTitle Head(Sales).
                                        // With no Title, jobTitle is simply Job, which may itself
                                        // be empty.
                                        if (!string.IsNullOrEmpty(item.Job))
                                        {
                                            contact.Record.jobTitle = string.Format("{0}({1})", item.Title, item.Job);
                                        }
                                        else
                                        {
                                            contact.Record.jobTitle = item.Title;
                                        }
                                    }
                                    else
                                    {
                                        contact.Record.jobTitle = item.Job;
                                    }
                                    contact.Record.company = item.Company;
                                    contact.Record.department = item.Department;
                                    has = true;
                                }
                                break;
                            case DataItemState.Deleted:
                                {
                                    contact.Record.company = string.Empty;
                                    contact.Record.department = string.Empty;
                                    contact.Record.jobTitle = string.Empty;
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Record.note is reset to a single space, then every non-deleted note is joined with CRLF,
        /// so notes a and b give a\r\nb. The result is cut to at most 65536 characters. If every
        /// note is deleted or empty, the note stays a single space.
        /// </summary>
        static void RemoveNoteInfo(Contact contact)
        {
            if (contact.Notes.Modified)
            {
                StringBuilder sb = new StringBuilder();
                contact.Record.note = " ";
                foreach (StringProperty item in contact.Notes)
                {
                    switch (item.ItemState)
                    {
                        case DataItemState.Added:
                        case DataItemState.Modified:
                        case DataItemState.Unchanged:
                            {
                                // This tests the text built so far rather than counting items, so
                                // an empty first note adds no separator before the next one.
                                if (string.IsNullOrEmpty(sb.ToString()))
                                {
                                    sb.Append(item.Value);
                                }
                                else
                                {
                                    sb.Append("\r\n" + item.Value);
                                }
                            }
                            break;
                    }
                }
                if (sb.Length > 0)
                {
                    contact.Record.note = sb.ToString(0, Math.Min(sb.Length, 65536));
                }
            }
        }

        /// <summary>
        /// Overload that passes no per-record callback.
        /// </summary>
        internal static void CreatePropertyGroupTask(ContactGroupPropertyList list, ContactGroupList groups, BaseRecordsModifyTask task, string id)
        {
            CreatePropertyGroupTask(list, groups, task, id, null);
        }

        /// <summary>
        /// Applies a contact's changed group memberships by editing the affected groups' member
        /// lists. Each such group is queued as a Modified record with recordType Group. Groups are
        /// looked up by id, and any that are not found are skipped. A group touched by several
        /// changes gets one AddRecord call per change.
        /// </summary>
        internal static void CreatePropertyGroupTask(ContactGroupPropertyList list, ContactGroupList groups, BaseRecordsModifyTask task, string id, SyncItemCompletedHandler callback)
        {
            IList<ContactGroupProperty> changedList = list.GetChanges();
            foreach (ContactGroupProperty item in changedList)
            {
                switch (item.ItemState)
                {
                    case DataItemState.Modified:
                        {
                            // A moved membership removes the contact from its old group and adds
                            // it to the new one. Both groups are sent, and either group is
                            // skipped if it cannot be found.
                            ContactGroup group = groups.Find(item.OriginalRecord.id);
                            if (group != null)
                            {
                                group.MemberIds.Remove(id);
                                group.Record.recordType = ContactRecordType.Group;
                                task.AddRecord(DataItemState.Modified, group.Record, callback);
                            }

                            ContactGroup newGroup = groups.Find(item.GroupId);
                            if (newGroup != null)
                            {
                                newGroup.MemberIds.Add(id);
                                newGroup.Record.recordType = ContactRecordType.Group;
                                task.AddRecord(DataItemState.Modified, newGroup.Record, callback);
                            }
                        }
                        break;
                    case DataItemState.Deleted:
                        {
                            // A removed membership takes id out of the original group's members.
                            // The group itself is queued as Modified, not Deleted.
                            ContactGroup group = groups.Find(item.OriginalRecord.id);
                            if (group != null)
                            {
                                bool deleted = group.MemberIds.Remove(id);
                                group.Record.recordType = ContactRecordType.Group;
                                task.AddRecord(DataItemState.Modified, group.Record, callback);
                            }
                        }
                        break;
                    case DataItemState.Added:
                        {
                            // A new membership is looked up by the current GroupId, while removals
                            // use OriginalRecord.id.
                            ContactGroup group = groups.Find(item.GroupId);
                            if (group != null)
                            {
                                group.MemberIds.Add(id);
                                group.Record.recordType = ContactRecordType.Group;
                                task.AddRecord(DataItemState.Modified, group.Record, callback);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Each Added, Deleted or Modified property gets recordType and the owning contact's id,
        /// then is queued with its own state. Items in any other state are skipped.
        /// </summary>
        internal static void CreatePropertyTask(ContactNormalPropertyList list, BaseRecordsModifyTask task, ContactRecordType recordType, string id, SyncItemCompletedHandler callback)
        {
            IList<ContactNormalProperty> changedList = list.GetChanges();
            foreach (ContactNormalProperty item in changedList)
            {
                switch (item.ItemState)
                {
                    case DataItemState.Added:
                    case DataItemState.Deleted:
                    case DataItemState.Modified:
                        {
                            item.Record.recordType = recordType;
                            item.Record.ownerid = id;
                            task.AddRecord(item.ItemState, item.Record, callback);
                        }
                        break;
                }
            }
        }

        internal static void CreatePropertyTask(ContactNormalPropertyList list, BaseRecordsModifyTask task, ContactRecordType recordType, string id)
        {
            CreatePropertyTask(list, task, recordType, id, null);
        }

        /// <summary>
        /// Same rule as the normal-property overload, applied to IM entries and queued without a
        /// callback.
        /// </summary>
        internal static  void CreatePropertyTask(ContactIMPropertyList list, BaseRecordsModifyTask task, ContactRecordType recordType, string id)
        {
            IList<ContactIMProperty> changedList = list.GetChanges();
            foreach (ContactIMProperty item in changedList)
            {
                switch (item.ItemState)
                {
                    case DataItemState.Added:
                    case DataItemState.Deleted:
                    case DataItemState.Modified:
                        {
                            item.Record.recordType = recordType;
                            item.Record.ownerid = id;
                            task.AddRecord(item.ItemState, item.Record);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Same rule again for street addresses, also queued without a callback.
        /// </summary>
        internal static void CreatePropertyTask(ContactAddressPropertyList list, BaseRecordsModifyTask task, ContactRecordType recordType, string id)
        {
            IList<AddressProperty> changedList = list.GetChanges();
            foreach (AddressProperty item in changedList)
            {
                switch (item.ItemState)
                {
                    case DataItemState.Added:
                    case DataItemState.Deleted:
                    case DataItemState.Modified:
                        {
                            item.Record.recordType = recordType;
                            item.Record.ownerid = id;
                            task.AddRecord(item.ItemState, item.Record);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The first changed date named birthday is handled apart, because its value travels in the
        /// contact record (see RemoveBirthdayInfo). getedAdded limits this to one item, so any
        /// later birthday items are queued as ordinary dates.
        /// </summary>
        internal static void CreateDateTask(ContactDatePropertyList list, BaseRecordsModifyTask task, ContactRecordType recordType, string id)
        {
            bool getedAdded = false;
            IList<ContactDateProperty> changedList = list.GetChanges();
            foreach (ContactDateProperty item in changedList)
            {
                if (string.Equals(item.Name, ContactDateFlags.birthday.ToString()) && !getedAdded)
                {
                    // A date renamed to birthday from another name has its record queued as
                    // Deleted, since its value now lives in the birthday field. recordType and
                    // ownerid are not set on this path. An added, deleted or already-birthday item
                    // queues nothing.
                    if (item.ItemState == DataItemState.Modified)
                    {
                        if (!string.Equals(item.OriginalRecord.name, ContactDateFlags.birthday.ToString()))
                        {
                            task.AddRecord(DataItemState.Deleted, item.Record);
                        }
                    }

                    getedAdded = true;
                }
                else
                {
                    switch (item.ItemState)
                    {
                        case DataItemState.Added:
                        case DataItemState.Deleted:
                        case DataItemState.Modified:
                            {
                                item.Record.recordType = recordType;
                                item.Record.ownerid = id;

                                if (item.ItemState == DataItemState.Modified)
                                {
                                    // A date renamed away from birthday was never stored as a
                                    // separate date record. It is therefore queued as Added
                                    // instead of Modified, and the continue skips the normal
                                    // queueing below.
                                    if (string.Equals(item.OriginalRecord.name, ContactDateFlags.birthday.ToString()))
                                    {
                                        if (!string.Equals(item.OriginalRecord.name, item.Name))
                                        {
                                            task.AddRecord(DataItemState.Added, item.Record);
                                            continue;
                                        }
                                    }
                                }
                                task.AddRecord(item.ItemState, item.Record);
                            }
                            break;
                    }
                }
            }
        }
    }
}
