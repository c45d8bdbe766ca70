/*
 * Represents one message in an SmsThread. Its fields live in an IOSSmsRecord, and it owns an
 * AttachmentList. The constructors cover three cases: a blank new item, an item loaded from a
 * record (which raises the manager's maxMsgId), and a composed message with a recipient and text.
 * Save builds a MultiAsyncTask with the message's own save, added only when something changed,
 * followed by its attachments' batch. That task is queued on the SMS manager's delayed commit.
 * Most properties read and write the record directly. ContactId and ContactName look up the device
 * contacts lazily and cache the result, and an item that becomes Purged clears its attachments.
 */
#region Using directives
using System;
using System.Globalization;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.SMS;
using ZALRELIN.Common;

#endregion

namespace ZALRELIN.Device.IOS
{
    class SmsItem :
        DataItem<IOSSmsRecord>, ISmsItem, IBaseIOSSmsItem, IRWIntIdKeyDataItem
    {
        #region Variables

        SmsThread thread;
        AttachmentList attachments;

        internal int autoid;

        /// <summary>
        /// Cached only after a lookup succeeds. While no contact matches it stays null, and each
        /// read looks again.
        /// </summary>
        private string contactName;

        #endregion

        #region Constructions

        internal SmsItem(SmsThread thread)
        {
            // The attachment list is created before thread is set; it only stores this item.
            attachments = new AttachmentList(this);
            this.thread = thread;

            // The id is a random non-negative int, seeded from a GUID hash so that items created
            // in quick succession do not share a seed.
            Record.id = new Random(System.Guid.NewGuid().GetHashCode()).Next();
            if (String.IsNullOrEmpty(Record.guid))
            {
                Record.guid = System.Guid.NewGuid().ToString().ToUpper();
            }
        }

        internal SmsItem(SmsThread thread, IOSSmsRecord record)
            : base(record)
        {
            this.thread = thread;
            // Keeps the manager's maxMsgId at the highest id seen among loaded messages.
            if (record.id > thread.Owner.maxMsgId)
            {
                thread.Owner.maxMsgId = record.id;
            }
            attachments = new AttachmentList(this);
        }

        internal SmsItem(SmsThread thread, string toNumber, string content, SmsType smsType)
            : this(thread)
        {
            // Replaces the guid set by the chained constructor, so a composed message always gets
            // a fresh uppercase GUID.
            Record.guid = System.Guid.NewGuid().ToString().ToUpper();

            if (!string.IsNullOrEmpty(toNumber))
            {
                // All trailing semicolons are removed, for example "5551234;;" becomes "5551234".
                toNumber = toNumber.TrimEnd(';');
            }
            else
            {
                // With no recipient, the message is stored with the number "Draft".
                toNumber = "Draft";
            }
            Record.number = toNumber;
            Record.text = content;
            Record.smstype = smsType;
            Record.time = DateTime.Now;
        }

        #endregion

        #region Methods

        #region IMobileAssignable member

        /// <summary>
        /// Number and UID are copied only when non-empty, so a blank source value keeps the current
        /// one. Subject, Body, state flags, MimeType, Payload and AttributedBody are copied as
        /// given, including nulls. Number goes through its setter, which trims trailing semicolons.
        /// </summary>
        public void Assign(object source)
        {
            ISmsItem smsitem = source as ISmsItem;
            if (smsitem != null)
            {
                if (!string.IsNullOrEmpty(smsitem.Number))
                {
                    Number = smsitem.Number;
                }
                Subject = smsitem.Subject;
                Body = smsitem.Body;
                SmsType = smsitem.SmsType;
                Time = smsitem.Time;
                SendState = smsitem.SendState;
                Read = smsitem.Read;
                Locked = smsitem.Locked;
            }
            IIOSSmsItem iositem = source as IIOSSmsItem;
            if (iositem != null)
            {
                if (!String.IsNullOrEmpty(iositem.UID))
                {
                    UID = iositem.UID;
                }
                this.MimeType = iositem.MimeType;
                this.Payload = iositem.Payload;
            }

            IIOSSmsItem2 iositem2 = source as IIOSSmsItem2;
            if (iositem2 != null)
            {
                this.AttributedBody = iositem2.AttributedBody;
            }
        }

        #endregion

        protected override void OnItemChanged(DataItemAction action)
        {
            base.OnItemChanged(action);
            // Once purged, the attachment list is emptied after the base class has processed the
            // change.
            if (ItemState == DataItemState.Purged)
            {
                attachments.Clear();
            }
        }

        #region DataItem implement
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);

            this.thread.Owner.AddTaskDelayCommit(task);
            return task;
        }

        /// <summary>
        /// The batch itself has no callback. completed reaches only the SaveSmsItemTask, so it does
        /// not fire when the message has no change. The attachment batch is added every time, with
        /// null callbacks.
        /// </summary>
        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            MultiAsyncTask multiTask = new MultiAsyncTask(null, null);
            if (HasChange)
            {
                multiTask.Add(new SaveSmsItemTask(this, completed, userState));
            }
            multiTask.Add(attachments.GetSaveTask(null, null, null));
            return multiTask;
        }
        #endregion

        /// <summary>
        /// Passes straight through to SMSUtils.DevicePathToLocalPath and returns its result and out
        /// values unchanged.
        /// </summary>
        public bool DevicePathToLocalPath(string localRootPath, string path, bool useHashFileName, bool isReceive,
            out string localPath, out string previewPath, out string extension, out bool needFlipPreview)
        {
            return ZALRELIN.Device.IOS.SMS.SMSUtils.DevicePathToLocalPath(localRootPath, path, useHashFileName, isReceive,
                out localPath, out previewPath, out extension, out needFlipPreview);
        }
        #endregion

        #region Properties
        public SmsThread Thread
        {
            get
            {
                return thread;
            }
        }

        public byte[] AttributedBody
        {
            get
            {
                return Record.attributedBody;
            }
            set
            {
                Record.attributedBody = value;
            }
        }

        #region IBaseMessageItem3 members
        public int Id
        {
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        public string UID
        {
            get { return this.Record.guid; }
            set { this.Record.guid = value; }
        }

        public string Guid
        {
            get { return Record.guid; }
        }

        public string Number
        {
            get { return Record.number; }
            set
            {
                // Trims trailing semicolons the same way as the composing constructor. Null or
                // empty values are stored as given.
                if (!string.IsNullOrEmpty(value))
                {
                    value = value.TrimEnd(';');
                }
                Record.number = value;
            }
        }

        public string Subject
        {
            get { return Record.subject; }
            set { Record.subject = value; }
        }

        public string Body
        {
            get { return Record.text; }
            set { Record.text = value; }
        }

        public SmsType SmsType
        {
            get { return Record.smstype; }
            set { Record.smstype = value; }
        }

        public DateTime Time
        {
            get
            {
                return Record.time;
            }
            set
            {
                Record.time = value;
            }
        }

        public SmsSendState SendState
        {
            get { return Record.sendstate; }
            set { Record.sendstate = value; }
        }

        public int ContactId
        {
            get
            {
                // A stored 0 means no contact is known yet. The lookup matches by number or email
                // and writes a found id back to the record, so later reads skip it. When nothing
                // is found the value stays 0 and the lookup is repeated.
                int cid = Record.contactid;
                if (cid == 0 && thread != null && thread.Owner != null)
                {
                    IContact contact = thread.Owner.Device.ContactManager.Contacts.FindByNumberOrEmail(this.Number);
                    if (contact != null)
                    {
                        cid = Record.contactid = contact.Id;
                    }
                }
                return cid;
            }
            set { Record.contactid = value; }
        }

        string ISmsItem.ContactId
        {
            // The string form uses the invariant culture. The setter uses int.Parse, which throws
            // on null or non-numeric text, and it stores the value without any lookup.
            get { return ContactId.ToString(CultureInfo.InvariantCulture); }
            set { Record.contactid = int.Parse(value); }
        }

        public string ContactName
        {
            get
            {
                // Unlike ContactId, this lookup matches by number only and does not check that
                // thread.Owner is non-null.
                if (contactName == null && thread != null)
                {
                    IContact contact = thread.Owner.Device.ContactManager.Contacts.FindByNumber(this.Number);
                    if (contact != null)
                    {
                        contactName = contact.FullName;
                    }
                }
                return contactName;
            }
        }

        public int ThreadId
        {
            get
            {
                int tid = Record.chat_id;
                // A negative chat_id falls back to the owning thread's Id, for example -1 gives
                // thread.Id. A value of 0 is returned as is.
                if (tid < 0 && thread != null)
                {
                    tid = thread.Id;
                }
                return tid;
            }
            set { Record.chat_id = value; }
        }

        public bool Locked
        {
            get { return Record.locked; }
            set { Record.locked = value; }
        }

        public bool Read
        {
            get { return Record.read; }
            set { Record.read = value; }
        }

        #endregion

        #region IBaseIOSSmsItem members

        public string MimeType
        {
            get { return Record.mimeType; }
            set { Record.mimeType = value; }
        }

        public byte[] Payload
        {
            get { return Record.payload; }
            set { Record.payload = value; }
        }

        IAttachmentList IMsgItem.Attachments
        {
            get { return attachments; }
        }

        /// <summary>
        /// The same list as the interface property, exposed with its concrete type so GetSaveTask
        /// and Attachment can use it.
        /// </summary>
        internal AttachmentList Attachments
        {
            get { return attachments; }
        }

        public byte[] AttachmentInfo
        {
            get { return Record.attachmentInfo; }
        }



        #endregion

        #region IBaseIOSSmsItem2 members
        IBaseIOSSmsThread IBaseIOSSmsItem.Thread
        {
            get { return thread; }
        }
        #endregion

        #endregion
    }
}
