/*
 * Represents one Viber conversation with its list of messages. It watches that list and marks
 * itself modified when a message is added, removed or changed, so a save of the thread list picks
 * it up. Thread ids are unique within the manager, which keeps the highest one in use.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
	class ViberThread : BaseMsgThread<BaseViberChatRecord>, IViberThread
	{
		ViberManager owner;

		ViberMsgItemList items;

		internal int autoid;

		internal ViberThread(ViberManager owner)
		{
			this.owner = owner;

			this.items = new ViberMsgItemList(this);
			this.items.ItemChanged += OnSmsItemChanged;
		}
		internal ViberThread(ViberManager owner, BaseViberChatRecord record)
			: base(record)
		{
			this.owner = owner;
			// Raising the manager's maximum keeps ids from ViberThreadList.Add above every loaded
			// thread.
			if (record.id > owner.maxThreadId) {
				owner.maxThreadId = record.id;
			}

			this.items = new ViberMsgItemList(this);
			this.items.ItemChanged += OnSmsItemChanged;
		}

		// 当短信项变化时, 把当前会话设为已修改
		void OnSmsItemChanged(object sender, DataItemChangeEventArgs e)
		{
			switch (e.Action) {
				case DataItemAction.Add:
				case DataItemAction.Remove:
				case DataItemAction.Modify:
					// Only an unchanged thread is moved to Modified. A thread that is already
					// added, modified or deleted keeps its state, so a new thread is not turned
					// into a modified one.
					if (ItemState == DataItemState.NoChange)
						SetModified();
					break;
			}
		}

		protected override void OnItemChanged(DataItemAction action)
		{
			base.OnItemChanged(action);
			// When the thread itself is deleted, its messages are dropped along with it.
			if (ItemState == DataItemState.Deleted) {
				items.Clear();
			}
		}
		#region IViberThread 成员

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
		{
			AsyncTask task = new AsyncTask(completed, userState);
			task.Start();
			return task;
		}

		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			AsyncTask task = GetSaveTask(completed, userState);
			Owner.AddTaskDelayCommit(task);
			return task;
		}

		internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			MultiAsyncTask task = new MultiAsyncTask(null, null);

			// Without changes the returned task is empty, so each thread in a list save always
			// adds a task, even if there is nothing to write.
			if (HasChange) {
				task.Add(new IOS.Viber.SaveViberThreadTask(this, completed, userState));
			}

			return task;
		}

		static bool ContainsNumber(string value, IEnumerable<string> list)
		{
			// Returns true on the first entry that PhoneNumberUtils.compare matches, and false for
			// an empty list.
			foreach (string item in list) {
				if (PhoneNumberUtils.compare(value, item, true)) {
					return true;
				}
			}
			return false;
		}

		public ViberManager Owner
		{
			get {
				return owner;
			}
		}

		public int Id
		{
			get {
				return this.Record.id;
			}
            set
            {
                this.Record.id = value;
            }
		}

		public ViberMsgItemList Items
		{
			get {
				return items;
			}
		}
		#endregion
		#region IMsgThread 成员

		IMsgItemList IMsgThread.Items
		{
			get { return this.items; }
		}
		#endregion
	}
}
