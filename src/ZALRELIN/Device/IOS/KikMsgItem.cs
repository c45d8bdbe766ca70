/*
 * Represents one Kik message inside a thread, with its own attachment list. A message reaches the
 * manager through its thread: saving queues a composite task on the thread's owner. That composite
 * holds the message's own save task, but only when the message changed, followed by its
 * attachments' save task. Loaded records raise the manager's maxMsgId, and a deleted message drops
 * its attachments.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Kik;

    internal class KikMsgItem : BaseMsgItem<BaseKikMessageRecord>, IKikMsgItem
    {
        private KikThread thread;

        private KikAttachmentList attachments;

        internal int autoid;

        internal KikMsgItem(KikThread thread)
        {
            this.attachments = new KikAttachmentList(this);

            this.thread = thread;

            // Starts with a random id seeded from a GUID hash. KikMsgItemList.Add replaces it with
            // the next maxMsgId.
            this.Record.id = new System.Random(Guid.NewGuid().GetHashCode()).Next();
        }

        internal KikMsgItem(KikThread thread, BaseKikMessageRecord record)
            : base(record)
        {
            this.thread = thread;

            // Raises the shared high-water mark, so a message added later gets an id above every
            // loaded one. For example, loading id 57 when the mark is 40 sets it to 57, and the
            // next Add uses 58.
            if (record.id > thread.Owner.maxMsgId)
            {
                thread.Owner.maxMsgId = record.id;
            }

            this.attachments = new KikAttachmentList(this);
        }


        internal KikMsgItem(KikThread thread, string sender, string content)
            : this(thread)
        {
            this.Record.number = sender;
            this.Record.text = content;
            // Stamped with the local time, DateTime.Now, at creation.
            this.Record.time = DateTime.Now;
        }

        protected override void OnItemChanged(DataItemAction action)
        {
            base.OnItemChanged(action);

            // The base handler runs first. When that leaves the item Deleted, its attachments are
            // cleared with it.
            if (this.ItemState == DataItemState.Deleted)
            {
                this.attachments.Clear();
            }
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = this.GetSaveTask(completed, userState);
            thread.Owner.AddTaskDelayCommit(task);

            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, Object userState)
        {
            // The inner composite has no callback of its own. Per-item completion is reported only
            // through SaveKikItemTask.
            MultiAsyncTask result = new MultiAsyncTask(null, null);

            if (this.HasChange)
            {
                result.Add(new SaveKikItemTask(this, completed, userState));
            }

            // The attachments' save task is always appended, even when this message itself is
            // unchanged. That task also queues itself on the manager.
            result.Add(this.attachments.GetSaveTask(null, null, null));

            return result;
        }

        public KikThread Thread
        {
            get { return this.thread; }
        }

        public int Id
        {
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        public int ThreadId
        {
            get
            {
                // Returns the owning thread's id; the message's own id is used only when there is no thread.
                var id = this.Record.id;
                // Examples: with no thread and id 5 it gives 5; with a thread whose Id is 12 it
                // gives 12; with no thread and id -1 it gives -1.
                if (id >= 0 && this.thread == null)
                {
                    return id;
                }
                if (this.thread != null)
                {
                    return this.thread.Id;
                }
                return id;
            }
            // Requires an owning thread. The new id applies to the whole thread, so every message
            // in it reports the same value.
            set
            {
                // Writes the owning thread's id; the message's own Id is left as it is.
                this.thread.Id = value;
            }
        }

        IAttachmentList IMsgItem.Attachments
        {
            get { return this.attachments; }
        }

        internal KikAttachmentList Attachments
        {
            get { return this.attachments; }
        }

        /// <summary>
        /// The explicit IMsgItem2 members forward to the inherited properties of the same names.
        /// </summary>
        MsgType IMsgItem2.MsgType
        {
            get { return this.MsgType; }
        }

        MsgNoticeType IMsgItem2.NoticeType
        {
            get { return this.NoticeType; }
        }

        String IMsgItem2.ToNumber
        {
            get { return this.ToNumber; }
        }

        String IMsgItem2.ToName
        {
            get { return this.ToName; }
        }
    }
}
