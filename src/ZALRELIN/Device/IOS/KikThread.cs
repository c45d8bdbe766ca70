/*
 * Represents one Kik conversation and owns its message list. The thread listens to its messages:
 * when one is added, changed or has a changed child, an unchanged thread marks itself modified.
 * Deleting the thread clears its messages. Saving covers only the thread's own record; messages
 * queue their own save tasks.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using System.Collections.Generic;
    using ZALRELIN.Common;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Kik;

    internal class KikThread : BaseMsgThread<BaseKikChatRecord>, IKikThread
    {
        private KikManager owner;

        private KikMsgItemList items;

        internal int autoid;

        internal KikThread(KikManager owner)
        {
            this.owner = owner;
            this.items = new KikMsgItemList(this);
            // Subscribed in both constructors, so every thread tracks changes in its messages.
            this.items.ItemChanged += this.OnSmsItemChanged;
        }

        internal KikThread(KikManager owner, BaseKikChatRecord record)
            : base(record)
        {
            this.owner = owner;
            // Raises the manager's maxThreadId, so threads added later get ids above every loaded
            // thread.
            if (record.id > owner.maxThreadId)
            {
                owner.maxThreadId = record.id;
            }

            this.items = new KikMsgItemList(this);
            this.items.ItemChanged += this.OnSmsItemChanged;
        }

        private void OnSmsItemChanged(Object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.ItemAdded:
                case DataItemAction.ItemChanged:
                case DataItemAction.ChildItemChanged:
                    // SetModified runs only from UnChanged, so an Added or Deleted state is not
                    // overwritten. Item removals fall through to default and do not mark the
                    // thread.
                    if (this.ItemState == DataItemState.UnChanged)
                    {
                        this.SetModified();
                    }
                    break;
                default:
                    break;
            }
        }

        protected override void OnItemChanged(DataItemAction action)
        {
            base.OnItemChanged(action);

            // A deleted thread clears its message list. Each message, in turn, clears its
            // attachments when it is deleted.
            if (this.ItemState == DataItemState.Deleted)
            {
                this.items.Clear();
            }
        }

        #region IMobileItemSync Members
        public IAsyncTask Load(SyncCompletedHandler completed, Object userState)
        {
            // The AsyncTask is built from just the callback and state and started at once; no
            // loading happens here.
            AsyncTask task = new AsyncTask(completed, userState);
            task.Start();

            return task;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, Object userState)
        {
            AsyncTask task = this.GetSaveTask(completed, userState);
            this.Owner.AddTaskDelayCommit(task);

            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, Object userState)
        {
            // Only a changed thread contributes a SaveKikThreadTask. Otherwise the composite stays
            // empty.
            MultiAsyncTask result = new MultiAsyncTask(null, null);

            if (this.HasChange)
            {
                result.Add(new SaveKikThreadTask(this, completed, userState));
            }

            return result;
        }
        #endregion

        private static bool ContainsNumber(string value, IEnumerable<string> list)
        {
            // True as soon as one entry compares equal through PhoneNumberUtils.compare. An empty
            // list gives false.
            foreach (string an in list)
            {
                if (PhoneNumberUtils.compare(value, an, true))
                {
                    return true;
                }
            }
            return false;
        }

        public KikManager Owner
        {
            get { return this.owner; }
        }

        public int Id
        {
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        public KikMsgItemList Items
        {
            get { return this.items; }
        }

        IMsgItemList IMsgThread.Items
        {
            get { return this.items; }
        }
    }
}
