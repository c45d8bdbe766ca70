/*
 * Lists Viber messages, either for one thread or, when built from the manager, for all threads.
 * New messages get a counter that is local to the list and an id from the manager's shared
 * maximum. Saving gathers the changed messages into one task and queues it with the manager for a
 * later commit.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
	class ViberMsgItemList : BaseMsgItemList<ViberMsgItem, IViberMsgItem>, IViberMsgItemList
	{
		ViberManager smsManager;
		Device.IOS.ViberThread owner;

		int autoId;

		bool isLoadAll;

		internal ViberMsgItemList(ViberThread thread)
		{
			this.owner = thread;
			this.smsManager = thread.Owner;
			this.isLoadAll = false;
		}

		/// <summary>
		/// This constructor leaves the owner thread null and sets the load-all flag that LoadAllMsg
		/// reports.
		/// </summary>
		internal ViberMsgItemList(ViberManager smsManager)
		{
			this.smsManager = smsManager;
			this.isLoadAll = true;
		}

		protected override bool OnLoad(AsyncTask task, object userState)
		{
			return true;
		}

		#region IViberMsgItemList 成员

		IViberMsgItem IViberMsgItemList.Find(Int32 id)
		{
			return Find(id);
		}

		/// <summary>
		/// A linear scan that returns the first message with a matching Id, or null if there is
		/// none. It assumes every enumerated item is a ViberMsgItem, because the cast would throw
		/// otherwise.
		/// </summary>
		public ViberMsgItem Find(Int32 id)
		{
			using (IEnumerator<IViberMsgItem> e = this.GetEnumerator()) {
				while (e.MoveNext()) {
					ViberMsgItem msg = (ViberMsgItem)e.Current;
					if (msg.Id == id) {
						return msg;
					}
				}
			}
			return null;
		}
		#endregion

		#region 保存
		/// <summary>
		/// Saves each changed message through one MultiAsyncTask and queues it with the list's
		/// manager for delayed commit.
		/// </summary>
		public override AsyncTask GetSaveTask(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCallback, object userState)
		{
			MultiAsyncTask task = new MultiAsyncTask(allCompleted, userState);

			foreach (ViberMsgItem item in GetChanges()) {
				task.Add(item.GetSaveTask(itemCallback, userState));
			}

			this.smsManager.AddTaskDelayCommit(task);

			return task;
		}

		#endregion

		#region IMsgItemList 成员

		public ViberMsgItem Add(string chatid, DateTime modifytime, string msg, string status, Int32 type, string sender)
		{
			ViberMsgItem item = new ViberMsgItem(owner, sender, msg);
			// The constructor stamps the current time; it is replaced here with the given modify
			// time.
			item.Record.time = modifytime;
			item.Record.state = status;
			// autoid counts additions within this list only. Id comes from the manager's counter,
			// which all threads share. For example, if maxMsgId is 41, the item's Id becomes 42
			// and the maximum stays at 42.
			item.autoid = ++this.autoId;
			item.Id = ++owner.Owner.maxMsgId;
			Add(item);
			return item;
		}

		public IMsgItem Add(string number, string body)
		{
			ViberMsgItem item = new ViberMsgItem(owner, number, body);
			item.autoid = ++this.autoId;
			item.Id = ++owner.Owner.maxMsgId;
			Add(item);
			return item;
		}

		#endregion

		public override MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Read | MobileSyncMethods.Write | MobileSyncMethods.Refresh; }
		}

		public override MobileSyncSupports SyncSupports
		{
			get
			{
				// Airplane sync is offered only for a list that has an owner thread and a device
				// that reports air-traffic support. The manager-wide list always reports Regular
				// only.
				if (this.owner != null && this.owner.Owner.Device.BaseDevice.Info.SupportAirTraffic)
					return MobileSyncSupports.Regular | MobileSyncSupports.Airplane;
				else
					return MobileSyncSupports.Regular;
			}
		}

		public Device.IOS.ViberThread Owner
		{
			get { return owner; }
		}

		public bool LoadAllMsg
		{
			get { return isLoadAll; }
		}

		#region IMobileList<IMsgItem> 成员

		bool IMobileList<IMsgItem>.Remove(IMsgItem item)
		{
			return this.Remove(item);
		}

		IMsgItem IMobileList<IMsgItem>.this[int index]
		{
			get { return this[index]; }
		}

		#endregion
	}
}
