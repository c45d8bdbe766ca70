/*
 * Holds the Viber call records of one ViberManager and builds the tasks that load and save them.
 * Add creates a ViberCallItem with a random id and appends it. Load starts a LoadViberCallListTask
 * at once. Save sorts the list by time, gathers a save task for every changed item into one
 * MultiAsyncTask, and queues that task on the owner's transaction to run at commit.
 */
using System;

using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Viber;

namespace ZALRELIN.Device.IOS
{
    class ViberCallLogList : DataItemList<ViberCallItem, ICallItem>, IViberCallLogList
    {
        ViberManager owner;
        SyncState syncState;

        public ViberCallLogList(ViberManager owner)
        {
            this.owner = owner;
        }

        public ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            // The id is a non-negative value from a freshly seeded Random.
            int id = new Random(Guid.NewGuid().GetHashCode()).Next();
            ViberCallItem item = new ViberCallItem(owner, id, number, time, duration, calltype);
            this.Add(item);
            return item;
        }

        /// <summary>
        /// A linear search that returns the first item with a matching id, or null when no item has
        /// it.
        /// </summary>
        public ICallItem Find(int id)
        {
            foreach (ICallItem item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(SyncLoadKind.Async, MobileResLoadWay.None, completed, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(SyncLoadKind.Async, loadWay, completed, userState);
            task.Start();
            return task;
        }

        internal AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            return GetLoadTask(SyncLoadKind.Async, MobileResLoadWay.None, completed, userState);
        }

        internal AsyncTask GetLoadTask(SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            // Only loadWay and the callbacks reach the task; the list fills itself from the task's
            // results.
            return new LoadViberCallListTask(this, loadWay, completed, userState);
        }

        #region ICallDataList Members

        public IAsyncTask Save(SyncCompletedHandler callback, object userStat)
        {
            return Save(callback, null, userStat);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            AsyncTask task = GetSaveTask(completed, itemCallback, userState);
            // Nothing is written here; the task waits in the owner's transaction until that
            // transaction is committed.
            owner.AddTaskDelayCommit(task);
            return task;
        }

        public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // sort and save changed calllogs
            base.ListSort(ComparerByTime);
            // The list is sorted before the changes are gathered, so the item save tasks are added
            // in time order.
            foreach (ViberCallItem item in this.GetChanges())
            {
                task.Add(item.GetSaveTask(itemCallback, userState));
            }
            return task;
        }

        private int ComparerByTime(ViberCallItem a, ViberCallItem b)
        {
            // Earlier calls sort first, and equal times fall back to Id. Two calls at the same
            // time with ids 9 and 5 end up in the order 5, 9.
            int index = a.Time.CompareTo(b.Time);
            if (index == 0)
            {
                index = a.Id.CompareTo(b.Id);
            }
            return index;
        }

        public ViberManager Owner
        {
            get { return this.owner; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Sync | MobileSyncMethods.Write | MobileSyncMethods.Load; }
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
            set { this.syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read | MobileSyncSupports.Write; }
        }


        #endregion
    }
}
