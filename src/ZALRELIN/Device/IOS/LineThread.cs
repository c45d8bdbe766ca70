/*
 * One Line chat thread, holding its record, its owning LineManager and its message list. Inserts,
 * deletes and clears in that list mark the thread modified, and deleting the thread clears its
 * messages. When the thread has changes, saving wraps a SaveLineThreadTask in a task queued on the
 * manager's transaction.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Line;

namespace ZALRELIN.Device.IOS
{
    internal class LineThread : BaseMsgThread<BaseLineChatRecord>, ILineThread
    {
        private LineManager owner;
        private LineMsgItemList items;

        /// <summary>
        /// Per-list sequence number set by LineThreadList.Add, separate from Id.
        /// </summary>
        internal int autoid;

        internal LineThread(LineManager owner)
        {
            this.owner = owner;
            this.items = new LineMsgItemList(this);
            // Subscribed so that changes to the messages reach the thread's own state.
            this.items.ItemChanged += this.OnSmsItemChanged;
        }

        internal LineThread(LineManager owner, BaseLineChatRecord record)
            : base(record)
        {
            this.owner = owner;
            // Raises the manager's maxThreadId, so ids handed out later by LineThreadList.Add stay
            // above every loaded thread.
            if (record.id > this.owner.maxThreadId)
            {
                this.owner.maxThreadId = record.id;
            }

            this.items = new LineMsgItemList(this);
            this.items.ItemChanged += this.OnSmsItemChanged;
        }

        private void OnSmsItemChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Inserted:
                case DataItemAction.Deleted:
                case DataItemAction.Cleared:
                    // Only an Unchanged thread is set modified. A thread already in another state
                    // keeps it, and message actions other than insert, delete and clear are
                    // ignored.
                    if (this.ItemState == DataItemState.Unchanged)
                    {
                        this.SetModified();
                    }
                    break;
            }
        }


        protected override void OnItemChanged(DataItemAction action)
        {
            base.OnItemChanged(action);
            // Deleting a thread clears its messages too. The Cleared event from that clear reaches
            // OnSmsItemChanged but leaves the Deleted state alone.
            if (this.ItemState == DataItemState.Deleted)
            {
                this.items.Clear();
            }
        }

        #region ILineThread Members

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(completed, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = this.GetSaveTask(completed, userState);
            this.Owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            // The wrapper is returned even when there are no changes, and then it is empty. The
            // completed handler goes to the child task, not to the wrapper.
            MultiAsyncTask multi = new MultiAsyncTask(null, null);

            if (this.HasChange)
            {
                multi.Add(new SaveLineThreadTask(this, completed, userState));
            }
            return multi;
        }

        #endregion

        public LineManager Owner
        {
            get
            {
                return this.owner;
            }
        }

        /// <summary>
        /// UID is stored in the record's mid field, and LineMsgItem.ThreadUID reads it.
        /// </summary>
        public string UID
        {
            set
            {
                this.Record.mid = value;
            }
            get
            {
                return this.Record.mid;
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

        public LineMsgItemList Items
        {
            get
            {
                return this.items;
            }
        }

        #region IMsgThread Members

        IMsgItemList IMsgThread.Items
        {
            get
            {
                return this.items;
            }
        }

        #endregion

    }
}
