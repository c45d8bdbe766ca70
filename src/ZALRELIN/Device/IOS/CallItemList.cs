/*
 * Holds the device's call log as an in-memory list and loads, searches and saves it. Loading runs
 * as an async task. Contacts are ensured first, then the list is cleared under its sync root. A
 * CallLogDBLoadTask then yields a database path, and records are read from that database while the
 * ClearCalllog resource is locked. In deleted mode, removed rows from the database and rows from a
 * recovery scan are added too. Saving sorts the list and gathers one save task per changed item
 * into a MultiAsyncTask queued on the manager for delayed commit. SyncState moves through Loading,
 * then Sync or Failed.
 */
using System;

using ZALRELIN.Common;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Recovery;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Calllog;

namespace ZALRELIN.Device.IOS
{
    internal class CallItemList : DataItemList<CallItem, ICallItem>, ICallItemList
    {
        private CallManager owner;
        private SyncState syncState;

        public CallItemList(CallManager owner)
        {
            this.owner = owner;
        }

        public ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            // The id is a non-negative int from a Random seeded with a fresh Guid's hash, so ids
            // of added items follow no order.
            int id = new System.Random(Guid.NewGuid().GetHashCode()).Next();
            CallItem item = new CallItem(owner, id, number, time, duration, calltype);
            base.Add(item);
            return item;
        }

        public ICallItem Find(int id)
        {
            // Linear scan that returns the first item with a matching id, or null when none
            // matches.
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
            AsyncTask task = GetLoadTask(SyncLoadKind.Normal, MobileResLoadWay.Normal, completed, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(SyncLoadKind.Normal, loadWay, completed, userState);
            task.Start();
            return task;
        }

        internal AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            return GetLoadTask(SyncLoadKind.Normal, MobileResLoadWay.Normal, completed, userState);
        }

        internal AsyncTask GetLoadTask(SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            // The two options are passed to LoadCalllog when the task runs; this method does not
            // start the task, which lets ClearAll add it to a MultiAsyncTask.
            return AsyncTask.NewTask<SyncLoadKind, MobileResLoadWay>("LoadCallog", LoadCalllog, loadKind, loadWay, completed, userState);
        }

        private bool LoadCalllog(AsyncTask task, SyncLoadKind loadKind, MobileResLoadWay loadWay)
        {
            Loger.Info("<IOS_CallLog> LoadCalllog ");
            this.SyncState = SyncState.Loading;
            // Contacts are loaded first and take 0.9 of this task's progress weight, since
            // CallItem.OnLoadName reads the contact list; if this fails the call log is left
            // untouched and the state becomes Failed.
            bool success = owner.Device.ContactManager.EnsureLoadNoBackupMode(task, default(SyncLoadKind), 0.9);
            if (success)
            {
                AMDevice amDevice = owner.Device.BaseDevice;

                lock (this.SyncRoot)
                {
                    // Clearing happens inside the lock, so other holders of SyncRoot never see a
                    // half-rebuilt list; if the load then fails, the list stays empty.
                    this.ListClear();

                    CallLogDBLoadTask loadTask = new CallLogDBLoadTask(owner, loadKind, null, null);
                    // The sub-task gets the remaining progress weight and provides CalllogDBPath
                    // for the read below.
                    success = task.ExecuteTask(loadTask, null, TaskStep.Begin, task.RemainWeight);
                    if (success)
                    {
                        // ClearCalllog is held for the whole database read and released in
                        // finally, even if LoadDB throws.
                        amDevice.BeginLockRes(AMDeviceResKey.ClearCalllog);
                        try
                        {
                            success = LoadDB(loadTask.CalllogDBPath, loadWay);
                        }
                        finally
                        {
                            amDevice.EndLockRes(AMDeviceResKey.ClearCalllog);
                        }
                    }
                }
            }

            if (success)
            {
                Loger.Info("<IOS_CallLog> OnLoad Count:" + this.Count.ToString());
                this.SyncState = SyncState.Sync;
            }
            else
            {
                this.SyncState = SyncState.Failed;
            }

            return success;
        }

        private bool LoadDB(string calllogDBPath, MobileResLoadWay loadWay)
        {
            // The database reader is chosen by the device's product version.
            using (ICallLogDB db = CallLogDB.GetDB(owner.Device.BaseDevice.Info.ProductVersion, calllogDBPath, false))
            {
                foreach (BaseCalllogRecord record in db.GetItems())
                {
                    CallItem item = new CallItem(owner, record);
                    // Adding through ListAdd and then calling AcceptChanges marks loaded items as
                    // unchanged, so GetSaveTask's GetChanges does not write them back.
                    base.ListAdd(item);

                    item.AcceptChanges();
                }

                // Deleted-mode loads also take deleted rows from the same database; after the
                // database is disposed, its directory is scanned for recoverable history.
                if (MobileResLoadWayHelper.IsInclude(loadWay, MobileResLoadWay.DeletedModePC))
                {
                    foreach (BaseCalllogRecord record in db.GetDeletedItems())
                    {
                        CallItem item = new CallItem(owner, record);
                        base.ListAdd(item);

                        item.AcceptChanges();
                    }
                }
            }

            if (MobileResLoadWayHelper.IsInclude(loadWay, MobileResLoadWay.DeletedModePC))
            {
                LoadDeleted(calllogDBPath);
            }

            return true;
        }

        /// <summary>
        /// Compares against every listed item with CallItem.Equal, so a recovered row that
        /// duplicates any loaded record is skipped.
        /// </summary>
        bool Find(BaseCalllogRecord newRecord)
        {
            foreach (var item in this)
            {
                if ((item as CallItem).Equal(newRecord))
                {
                    return true;
                }
            }

            return false;
        }

        void OnCallHistory(DRCallHistory item, int percent)
        {
            if (item == null)
            {
                return;
            }

            if (!item.Deleted && Find(item.RowID) != null)
            {
                return;
            }

            BaseCalllogRecord record = new BaseCalllogRecord();
            item.Fill(record);

            if (Find(record))
            {
                return;
            }

            CallItem calllog = new CallItem(owner, record);
            ListAdd(calllog);
            calllog.AcceptChanges();
        }

        /// <summary>
        /// Scan callback: a row not marked deleted whose RowID is already a listed id is skipped,
        /// and other rows are filled into a new record, compared in full, and added as unchanged
        /// unless a match exists.
        /// </summary>
        private void OnCallHistory(int percent, int count, DRCallHistory item)
        {
            if (item == null)
            {
                return;
            }

            if (!item.Deleted && Find(item.RowID) != null)
            {
                return;
            }

            BaseCalllogRecord record = new BaseCalllogRecord();
            item.Fill(record);

            if (Find(record))
            {
                return;
            }

            CallItem calllog = new CallItem(owner, record);
            ListAdd(calllog);
            calllog.AcceptChanges();
        }

        private bool LoadDeleted(string calllogDBPath)
        {
            // The scan covers the directory that holds the call-log database and looks only for
            // deleted call-history rows.
            IOSDBRecover.Scan<DRCallHistory>(System.IO.Path.GetDirectoryName(calllogDBPath), OnCallHistory, IOSDBRecover.ScanType.Deleted, IOSDBRecover.ScanDBType.Calllog);
            return true;
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userStat)
        {
            return Save(callback, null, userStat);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback,  object userState)
        {
            AsyncTask task = GetSaveTask(completed, itemCallback, userState);
            owner.AddTaskDelayCommit(task);
            return task;
        }

        public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            MultiAsyncTask multiTask = new MultiAsyncTask(completed, userState);
            // Sorting before collecting changes adds the per-item save tasks in time order.
            ListSort(ComparerByTime);
            foreach (CallItem item in GetChanges())
            {
                multiTask.Add(item.GetSaveTask(itemCallback, userState));
            }

            return multiTask;
        }

        /// <summary>
        /// Orders by Time and breaks ties by Id; for example, two calls at the same time with ids 7
        /// and 3 sort as 3 then 7.
        /// </summary>
        private int ComparerByTime(CallItem a, CallItem b)
        {
            int result = a.Time.CompareTo(b.Time);
            if (result == 0)
            {
                result = a.Id.CompareTo(b.Id);
            }

            return result;
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Load | MobileSyncMethods.Save | MobileSyncMethods.Clear;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
            set
            {
                syncState = value;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Sync | MobileSyncSupports.Async; }
        }
    }
}
