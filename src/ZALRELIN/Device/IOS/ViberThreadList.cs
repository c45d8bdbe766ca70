/*
 * Lists the Viber threads that one manager owns and creates the load, statistics and save tasks
 * for them. New threads take their ids from the manager's shared maximum. Saving sorts the list by
 * time, collects a save task from each changed thread into one task, and queues it with the
 * manager for a later commit.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
	class ViberThreadList : BaseMsgThreadList<ViberThread, IViberThread>, IViberThreadList
	{
		ViberManager owner;

		int autoid;

		internal ViberThreadList(ViberManager owner)
		{
			this.owner = owner;
		}

		public override AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
		{
			return new IOS.Viber.LoadViberThreadListTask(this, loadWay, completed, userState);
		}
		public override AsyncTask GetLoadStatTask(SyncCompletedHandler completed, object userState)
		{
			return new Viber.LoadViberStatTask(this, false, completed, userState);
		}

		public override AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
		{
			MultiAsyncTask task = new MultiAsyncTask(completed, userState);

			// 先把新增项目按时间排列, 以便按时间顺序添加
			ListSort(this.TimeComparer);

			// The sort happens before this loop, so the threads' save tasks are added in time
			// order.
			foreach (ViberThread item in GetChanges()) {
				task.Add(item.GetSaveTask(itemCallback, userState));
			}
			owner.AddTaskDelayCommit(task);
			return task;
		}

		#region IViberThreadList 成员

		IViberThread IViberThreadList.Find(Int32 id)
		{
			return Find(id);
		}

		/// <summary>
		/// A linear scan by thread Id that returns the first match, or null. It assumes every
		/// enumerated item is a ViberThread.
		/// </summary>
		public ViberThread Find(Int32 id)
		{
			using (IEnumerator<IViberThread> e = this.GetEnumerator()) {
				while (e.MoveNext()) {
					ViberThread msg = (ViberThread)e.Current;
					if (msg.Id == id) {
						return msg;
					}
				}
			}
			return null;
		}
		#endregion

		#region IMsgThreadList 成员

		public IMsgThread Add(string[] numbers, DateTime lastTime)
		{
			ViberThread thread = new ViberThread(owner);
			// As in the message list, autoid is local to this list, while Id comes from the
			// manager. For example, if maxThreadId is 7, the new thread's Id is 8.
			thread.autoid = ++this.autoid;
			thread.Id = ++owner.maxThreadId;
			thread.Record.numberInfos.Add(numbers);
			thread.Time = lastTime;
			// ListAdd is called rather than Add, and the new thread is ordered by time only when
			// the list is next saved.
			ListAdd(thread);
			return thread;
		}
		#endregion
		#region IViberThreadList 成员

		public ViberManager Owner
		{
			get { return owner; }
		}

		public override MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Read | MobileSyncMethods.Write | MobileSyncMethods.Refresh; }
		}

		public override MobileSyncSupports SyncSupports
		{
			get {
				if (owner != null && owner.Device.BaseDevice.Info.SupportAirTraffic)
					return MobileSyncSupports.Regular | MobileSyncSupports.Airplane;
				else
					return MobileSyncSupports.Regular;
			}
		}
		#endregion

		#region IMsgThreadList 成员


		IMsgThread IMsgThreadList.Find(string[] numbers)
		{
			// Matching by phone numbers is done by the base list; this only exposes it through the
			// interface.
			return base.Find(numbers);
		}

		#endregion
		#region IMobileList<IMsgThread> 成员

		bool IMobileList<IMsgThread>.Remove(IMsgThread item)
		{
			return Remove(item);
		}

		IMsgThread IMobileList<IMsgThread>.this[int index]
		{
			get { return this[index]; }
		}

		#endregion
	}
}
