/*
 * Represents one WhatsApp conversation: its record fields, its list of messages and a link to the
 * manager. The thread listens to its message list, so adding, deleting or virtually modifying a
 * message marks a read-only thread as modified. That makes it appear among the changes when the
 * thread list saves. Saving combines a SaveWhatsappThreadTask, added only when the thread itself
 * has changes, with the message list's save task, and queues them on the manager. Load starts a
 * task that carries only the callbacks.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS
{
    internal class WhatsappThread : Base.BaseMsgThread<Base.BaseWhatsappMsgThreadRecord>,
        IWhatsappThread
    {
        private WhatsappManager owner;
        private WhatsappMsgItemList items;

        #region 构造函数

        internal WhatsappThread(WhatsappManager owner)
        {
            this.owner = owner;

            items = new WhatsappMsgItemList(this);
            // Subscribed in both constructors so that message changes reach the thread.
            items.ItemChanged += OnSmsItemChanged;
        }

        //为调用基类构造函数而存在

        internal WhatsappThread(WhatsappManager owner, Base.BaseWhatsappMsgThreadRecord record)
            : base(record)
        {
            this.owner = owner;
            // Keeps the manager's counter at least as large as any loaded id, so new threads from
            // WhatsappThreadList.Add never reuse one. Example: loading id 12 while the counter is
            // 9 sets it to 12.
            if (record.id > owner.maxThreadId)
            {
                owner.maxThreadId = record.id;
            }

            items = new WhatsappMsgItemList(this);
            items.ItemChanged += OnSmsItemChanged;

        }

        #endregion
        #region 内部方法
        //MessageItem发生改变时，会发生此列表（父列表）发生改变
        private void OnSmsItemChanged(Object sender, DataItemChangeEventArgs e)
        {
            DataItemAction action = e.Action;

            if (action == DataItemAction.NewAdded ||
                action == DataItemAction.Deleted ||
                action == DataItemAction.VirtualModified
                )
            {
                // Only an unchanged (ReadOnly) thread is promoted to modified; threads that are
                // already new or modified keep their state.
                if (ItemState == DataItemState.ReadOnly)
                {
                    SetModified();
                }
            }
        }

        protected override void OnItemChanged(DataItemAction action)
        {
            base.OnItemChanged(action);

            // When the thread becomes Invalid, its messages are dropped as well.
            if (ItemState == DataItemState.Invalid)
            {
                items.Clear();
            }
        }
        #endregion

        #region IWhatsappThread Members

        #region 读操作
        public IAsyncTask Load(SyncCompletedHandler completed, Object userState)
        {
            // The task holds only the callbacks and is started immediately; this method reads no
            // data.
            AsyncTask task = new AsyncTask(completed, userState);
            task.Start();

            return task;
        }
        #endregion

        #region 写操作
        public IAsyncTask Save(SyncItemCompletedHandler completed, Object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);

            Owner.AddTaskDelayCommit(task);

            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, Object userState)
        {
            // The combined task has no callbacks of its own; completed goes only to the thread's
            // save task.
            MultiAsyncTask task = new MultiAsyncTask(null, null);
            if (HasChange)
            {
                task.Add(new Whatsapp.SaveWhatsappThreadTask(this, completed, userState));
            }

            // The message list's task is added even when the thread is unchanged.
            // Items.GetSaveTask also queues its own task on the manager.
            task.Add(Items.GetSaveTask(null, null, null));
            return task;
        }
        #endregion

        #endregion

        #region 私有方法
        /// <summary>
        /// Returns true as soon as any entry matches under PhoneNumberUtils.compare with the flag
        /// true; an empty list gives false.
        /// </summary>
        private static Boolean ContainsNumber(String value, IEnumerable<String> list)
        {
            foreach (String comp in list)
            {
                if (PhoneNumberUtils.compare(value, comp, true))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region 属性
        public WhatsappManager Owner
        {
            get { return owner; }
        }
        #endregion

        #region BaseMsgThread override

        #region 属性
        public int Id
        {
            get
            {
                return Record.id;
            }
            set
            {
                Record.id = value;
            }
        }
        public string ContactId
        {
            get
            {
                return Record.contactuid;
            }
            set
            {
                Record.contactuid = value;
            }
        }
        public string ContactName
        {
            get
            {
                return Record.chatName;
            }
            set
            {
                Record.chatName = value;
            }
        }
        /// <summary>
        /// Read-only here; the value comes only from the record.
        /// </summary>
        public int LastMsgId
        {
            get
            {
                return Record.lastmsgid;
            }
            
        }

        /// <summary>
        /// Backed by the record's contactwhatsappid field.
        /// </summary>
        public string ChatIdentifier
        {
            get
            {
                return Record.contactwhatsappid;
            }
            set
            {
                Record.contactwhatsappid = value;
            }
        }

        public WhatsappMsgItemList Items
        {
            get { return items; }
        }
        #endregion

        #region IMsgThread Members
        IMsgItemList IMsgThread.Items
        {
            get { return Items; }
        }
        #endregion
        #endregion
    }
}
