/*
 * Represents one WhatsApp message in a thread, together with its attachment list, and sends saves
 * through the thread's manager. A loaded message wraps an existing record and raises the manager's
 * maxMsgId when its id is higher. A new message gets a random id; the draft constructor also fills
 * in number, text and the current time. Deleting the message clears its attachments. GetSaveTask
 * combines the message's own save task, when it has changes, with the attachment list's save task.
 */
using System;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Whatsapp;

namespace ZALRELIN.Device.IOS {
    #region WhatsappMsgItem
    class WhatsappMsgItem : BaseMsgItem<BaseWhatsappMessageRecord>, IWhatsappMsgItem {
        WhatsappThread thread;
        WhatsappAttachmentList attachments;

        internal WhatsappMsgItem(WhatsappThread thread) {
            this.attachments = new WhatsappAttachmentList(this);
            this.thread = thread;
            // The Random is seeded from a fresh GUID's hash instead of the clock, so messages
            // created at the same moment still draw from different seeds.
            Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
        }

        internal WhatsappMsgItem(WhatsappThread thread, BaseWhatsappMessageRecord record)
            : base(record) {
            this.thread = thread;
            // Example: loading messages with ids 12, 40 and 25, in that order, leaves maxMsgId at
            // 40.
            if (record.id > thread.Owner.maxMsgId) {
                thread.Owner.maxMsgId = record.id;
            }

            this.attachments = new WhatsappAttachmentList(this);
        }

        internal WhatsappMsgItem(WhatsappThread thread, string toNumber, string content) : this(thread) {
            // Only trailing semicolons are trimmed, so "a;b;" becomes "a;b". A null or empty
            // number becomes "Draft".
            if (!string.IsNullOrEmpty(toNumber)) {
                toNumber = toNumber.TrimEnd(';');
            } else {
                toNumber = "Draft";
            }
            Record.number = toNumber;
            Record.text = content;
            Record.time = DateTime.Now;
        }

        public override void Assign(object source) {
            base.Assign(source);
            IWhatsappMsgItem item = source as IWhatsappMsgItem;
            if (item != null) {
                // MsgType is copied on top of the base fields only when the source is also a
                // WhatsApp message item.
                this.MsgType = item.MsgType;                
            }
        }

        protected override void OnItemChanged(DataItemAction action) {
            base.OnItemChanged(action);
            // When the message ends up Deleted, its attachment list is cleared too.
            if (this.ItemState == DataItemState.Deleted) {
                attachments.Clear();   // 删除附件
            }
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState) {
            AsyncTask task = GetSaveTask(completed, userState);

            thread.Owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState) {
            MultiAsyncTask task = new MultiAsyncTask(null, null);
            // An unchanged message adds no item task, but the attachment list's save task is
            // always added.
            if (this.HasChange) {
                task.Add(new SaveWhatsappItemTask(this, completed, userState));
            }

            task.Add(attachments.GetSaveTask(null, null, null));
            return task;
        }

        public WhatsappThread Thread {
            get { return thread; }
        }

        public int Id {
            get { return Record.id; }
            set { Record.id = value; }
        }


        public int ThreadId {
            // Returns 0 when the message has no thread.
            get {
                if (thread != null) {
                    return thread.Id;
                }
                return 0;
            }
            // The setter writes the owning thread's id, not the message id.
            set { thread.Id = value; }
        }

        IAttachmentList IMsgItem.Attachments {
            get { return attachments; }
        }

        public WhatsappAttachmentList Attachments {
            get { return attachments; }
        }

        MsgType IMsgItem2.MsgType {
            get { return MsgType; }
        }

        MsgNoticeType IMsgItem2.NoticeType {
            get { return NoticeType; }
        }

        String IMsgItem2.ToNumber {
            get { return ToNumber; }
        }

        String IMsgItem2.ToName {
            get { return ToName; }
        }
    }
    #endregion
}
