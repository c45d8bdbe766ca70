/*
 * Saves the pending changes of a contact list by splitting them into two batch subtasks added to
 * the base multi-send task. The first batch holds newly added contact records and their group
 * links. The second holds modifications, deletions and every sub-record. New contacts are
 * referenced by their add key until the device replies. When the add batch completes, group member
 * lists that still hold those add keys are rewritten to the contacts' current ids.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.IOS {
    public class ContactListSaveTask : MultiSendTask {
        Info.ContactList contactList;
        ContactGroupList groupList;
        public ContactListSaveTask(Info.ContactList contactList, ContactGroupList groups, SyncItemCompletedHandler itemComplete, object userState)
            : base((SyncCompletedHandler)null, userState) {
            if (contactList == null)
                throw new ArgumentNullException("contact");
            if (groups == null)
                throw new ArgumentNullException("groups");

            this.contactList = contactList;
            this.groupList = groups;

            // New contact records get their own batch, so their device ids are known once that
            // reply is processed. Everything else goes into the second batch, including
            // sub-records of new contacts, which are keyed by add key.
            BaseRecordsModifyTask modAddTask = new BaseRecordsModifyTask();
            BaseRecordsModifyTask modOtherTask = new BaseRecordsModifyTask();

            foreach (var contact in contactList.GetChanges()) {
                ContactModifyTask.FormatRecords(contact);
                string key = string.Empty;
                switch (contact.ItemState) {
                    case DataItemState.Added:
                        modAddTask.AddRecord(DataItemState.Added, contact.Record, itemComplete);
                        // A new contact has no device id yet, so its sub-records and group links
                        // refer to it by its add key.
                        key = contact.Record.KeyAdd;
                        ContactModifyTask.AddGroups(contact.Groups, groups, modAddTask, key);
                        AddSubRecords(modOtherTask, contact, key);
                        break;
                    case DataItemState.Modified:
                    case DataItemState.Deleted:
                        modOtherTask.AddRecord(contact.ItemState, contact.Record, itemComplete);

                        // Existing contacts are referenced by their numeric id in text form.
                        key = contact.Record.id.ToString();
                        ContactModifyTask.AddGroups(contact.Groups, groups, modOtherTask, key);
                        AddSubRecords(modOtherTask, contact, key);
                        break;
                    default:
                        throw new InvalidOperationException();
                }

            }

            // An empty batch is never added, so a list with no changes adds no subtasks.
            if (modAddTask.Count > 0) {
                // Group membership is fixed up only after the add batch finishes, when added
                // records carry their returned ids.
                modAddTask.Complete += new EventHandler(modAddTask_Complete);
                this.Add(modAddTask);
            }
            if (modOtherTask.Count > 0)
                this.Add(modOtherTask);
        }

        /// <summary>
        /// Queues every kind of sub-record of one contact, each under its own record type and tied
        /// to the given contact key.
        /// </summary>
        static void AddSubRecords(BaseRecordsModifyTask task, Contact contact, string newContactId) {
            ContactModifyTask.AddSubRecords(contact.Emails, task, ContactRecordType.EmailAddress, newContactId);
            ContactModifyTask.AddSubRecords(contact.PhoneNumbers, task, ContactRecordType.PhoneNumber, newContactId);
            ContactModifyTask.AddSubRecords(contact.IMAddresses, task, ContactRecordType.IM, newContactId);
            ContactModifyTask.AddAddressSubRecords(contact.Addresses, task, ContactRecordType.StreetAddress, newContactId);
            ContactModifyTask.AddSubRecords(contact.Websites, task, ContactRecordType.Url, newContactId);
            ContactModifyTask.AddDateSubRecords(contact.Dates, task, ContactRecordType.Date, newContactId);
        }

        /// <summary>
        /// Rebuilds a map from add key to contact out of the list's pending changes. Any group
        /// member id equal to an add key is then swapped for that contact's current Id. For
        /// example, member 'K' of a contact whose add reply gave 57 becomes '57'. Dictionary.Add
        /// throws if two added contacts share an add key.
        /// </summary>
        void modAddTask_Complete(object sender, EventArgs e) {
            Dictionary<string, Contact> dic = new Dictionary<string, Contact>();
            foreach (var item in contactList.GetChanges()) {
                if (item.ItemState == DataItemState.Added)
                    dic.Add(item.Record.KeyAdd, item);
            }
            foreach (IContactGroup item in groupList) {
                ContactGroup g = (ContactGroup)item;
                for (int i = 0; i < g.MemberIds.Count; i++) {
                    string oldId = g.MemberIds[i];
                    if (dic.ContainsKey(oldId)) {
                        g.MemberIds[i] = dic[oldId].Id.ToString();
                    }
                    g.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Single-record add command: it sends one Added entry and, on a well-formed reply, parses
        /// the id returned under the record's add key into record.id.
        /// </summary>
        class ContactModifySyncItem : ContactTaskBase {
            ContactRecord record;
            public ContactModifySyncItem(ContactRecord record, object userState) : base(userState) { this.record = record; }
            protected override Serialization.NSArray CreateCmdProtocol {
                get {
                    Serialization.NSArray rootArray = new Serialization.NSArray();
                    rootArray.Add("SDMessageProcessChanges");
                    rootArray.Add(ContactProtocols.NAMESPACE);
                    Serialization.NSDictionary entityDic = new Serialization.NSDictionary();
                    var p = record.ToPair(DataItemState.Added);
                    entityDic.Add(p.Key, p.Value);
                    rootArray.Add(entityDic);

                    return rootArray;
                }
            }
            protected override void OnCompleted(Serialization.NSArray resultCmdProtocol) {
                if (this.SyncResult == SyncResult.Success) {
                    if (resultCmdProtocol != null && resultCmdProtocol.Count >= 3) {
                        // The casts and int.Parse throw if element 2 is not a dictionary, lacks
                        // the add key, or holds non-numeric text.
                        Serialization.NSDictionary dic = (Serialization.NSDictionary)resultCmdProtocol[2];
                        string st = (string)dic[record.KeyAdd];
                        record.id = int.Parse(st);
                    } else {
                        SyncResult = SyncResult.Fail;
                        this.ErrorText = "查询失败";
                    }
                }

            }
        }

    }
}
