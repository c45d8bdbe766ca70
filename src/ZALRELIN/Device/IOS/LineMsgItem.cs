/*
 * One message in a Line chat thread, holding its record, the thread it belongs to and its
 * attachment list. A new message gets a random id until a list assigns one from the manager's
 * counter, while a message built from a record raises that counter instead. Saving hands a task to
 * the manager's transaction through the thread.
 */
using System;
using System.Threading;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Line;

namespace ZALRELIN.Device.IOS
{
    internal class LineMsgItem : BaseMsgItem<BaseLineMessageRecord>, ILineMsgItem
    {
        private LineThread thread;
        private LineAttachmentList attachments;

        /// <summary>
        /// Per-list sequence number set by the LineMsgItemList Add methods, separate from Id.
        /// </summary>
        internal int autoid;

        internal LineMsgItem(LineThread thread)
        {
            this.thread = thread;
            this.attachments = new LineAttachmentList(this);
            // A random placeholder id, with the generator seeded from a fresh Guid's hash rather
            // than the clock. The LineMsgItemList Add methods overwrite it.
            this.Record.id = new System.Random(Guid.NewGuid().GetHashCode()).Next();
        }

        internal LineMsgItem(LineThread thread, BaseLineMessageRecord record)
            :base(record)
        {
            this.thread = thread;
            // Keeps maxMsgId at the largest loaded id, so ids later handed out by the Add methods
            // stay above it. This needs the thread and its owner to be set.
            if (record.id > this.thread.Owner.maxMsgId)
            {
                this.thread.Owner.maxMsgId = record.id;
            }
            this.attachments = new LineAttachmentList(this);
        }

        internal LineMsgItem(LineThread thread, string sender, string content)
            : this(thread)
        {
            this.Record.number = sender;
            this.Record.text = content;
            // Stamped with local time. The Add overload taking a modify time replaces it.
            this.Record.time = DateTime.Now;
        }

        #region ILineMsgItem Members

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = this.GetSaveTask(completed, userState);
            // Reaches the manager through the thread, so this needs a non-null thread.
            this.thread.Owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return new MultiAsyncTask(null, null);
        }
        #endregion

        public LineThread Thread
        {
            get
            {
                return this.thread;
            }
        }



        public int Id
        {
            set
            {
                this.Record.id = value;
            }
            get
            {
                return this.Record.id;
            }
        }
        
        public string ThreadUID
        {
            get
            {
                // Gives an empty string, not null, when there is no thread.
                if (this.thread != null)
                {
                    return thread.UID;
                }
                return string.Empty;
            }
        }
        
        
        /// <summary>
        /// Reads and writes the owning thread's id; the record id is read only when there is no
        /// thread.
        /// </summary>
        public int ThreadId
        {
            set
            {
                this.thread.Id = value;
            }
            get
            {
                // With a null thread both branches end in the record id, negative or not. A
                // non-null thread's Id always wins.
                int threadId = this.Record.id;
                if (threadId >= 0 && thread == null)
                {
                    return threadId;
                }
                    
                if(thread != null)
                {
                    return thread.Id;
                }
                return threadId;
            }
        }

        #region IMsgItem Members

        /// <summary>
        /// The interface property and the typed property return the same list, created in the
        /// constructor.
        /// </summary>
        IAttachmentList IMsgItem.Attachments
        {
            get { return this.attachments; }
        }

        public LineAttachmentList Attachments
        {
            get { return this.attachments; }
        }

        #endregion

        #region IMsgItem2 Members

        /// <summary>
        /// These explicit members forward to the base class values.
        /// </summary>
        MsgType IMsgItem2.MsgType
        {
            get { return base.MsgType; }
        }

        MsgNoticeType IMsgItem2.NoticeType
        {
            get { return base.NoticeType; }
        }

        string IMsgItem2.ToNumber
        {
            get { return base.ToNumber; }
        }

        string IMsgItem2.ToName
        {
            get { return base.ToName; }
        }

        #endregion
    }
}
