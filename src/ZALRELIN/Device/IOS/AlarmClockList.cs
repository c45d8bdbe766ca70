/*
 * Holds an iOS device's alarms and loads and saves them as a whole. Load starts a task that runs
 * OnLoadWorker: the worker empties the list, fetches the alarm database into a local directory,
 * then reads it under the device's synced-data lock and turns each record into an item. Saving
 * builds one save task per changed item, groups them in a MultiAsyncTask and queues that on the
 * manager's transaction for delayed commit. During a load the sync state goes to Syncing and ends
 * as Normal or Failed; the manager sets it to Dirty or Normal from outside.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.AlarmClocks;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class AlarmClockList : DataItemList<AlarmClockItem, IAlarmClock>, IAlarmClockList
    {
        private AlarmClockManager owner;
        private SyncState syncState;

        /// <summary>
        /// Highest id in use: raised by the alarms a load reads and by Add. It only grows and is
        /// never reset by a load, so new ids repeat neither loaded ones nor earlier ones.
        /// </summary>
        private int maxId;

        public AlarmClockList(AlarmClockManager owner)
        {
            this.owner = owner;
        }

        public IAlarmClock Add(string label, int hour, int minutes, AlarmRepeats repeats, bool snooze, bool vibrate)
        {
            AlarmClockItem item = new AlarmClockItem(owner, label, hour, minutes, repeats, snooze, vibrate);
            // The id is set only after the item joins the list. If the highest loaded id is 7, the
            // first new alarm gets 8 and the next one gets 9.
            this.Add(item);
            item.Id = ++maxId;
            return item;
        }

        /// <summary>
        /// Linear scan that returns the first item with this id, or null when none has it.
        /// </summary>
        public IAlarmClock Find(int id)
        {
            foreach (IAlarmClock item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        #region Implements IMobileListSync
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        public AsyncTask GetLoadTask(SyncCompletedHandler callback, Object userState)
        {
            // Returned unstarted so that callers such as the manager's ClearAll can place it
            // inside a MultiAsyncTask; Load starts it itself.
            return new AsyncTask(OnLoadWorker, true, callback, userState);
        }

        public IAsyncTask Load(SyncCompletedHandler callback, Object userState)
        {
            AsyncTask task = GetLoadTask(callback, userState);
            task.Start();
            return task;
        }

        private bool OnLoadWorker(AsyncTask task, Object userState)
        {
            AMDevice device = owner.Device.BaseDevice;
            syncState = SyncState.Syncing;
            // The list is emptied before the fetch, so a failed load leaves it empty with state
            // Failed.
            ListClear();

            // Runs as a subtask of this task; on success its DBDir names the local directory that
            // holds the fetched database.
            AlarmClockDBLoadTask getAlarmClockDB = new AlarmClockDBLoadTask(owner, SyncLoadKind.AlarmClock, null, null);

            bool ret = task.ExecuteTask(getAlarmClockDB, null, TaskStep.DevicePath, 0.9);
            if (ret)
            {
                // The lock covers opening and reading the database. The finally block releases it
                // even when either step throws.
                device.BeginLockRes(AMDeviceResKey.BackupDomain_SyncedDataFile);
                try
                {
                    using (var db = new AlarmClockDB(getAlarmClockDB.DBDir, device.Info.ProductVersion, string.Empty, false))
                    {
                        owner.DBSize = db.GetDBSize();
                        IEnumerable<BaseAlarmClockRecord> records = db.GetItems();
                        foreach (BaseAlarmClockRecord r in records)
                        {
                            AlarmClockItem item = new AlarmClockItem(owner, r);
                            ListAdd(item);
                            maxId = Math.Max(maxId, item.Id);
                            // Marks the newly read item as unchanged, so GetChanges leaves it out
                            // of the next save.
                            item.AcceptChanges();
                        }
                    }
                }
                finally
                {
                    device.EndLockRes(AMDeviceResKey.BackupDomain_SyncedDataFile);
                }
            }

            // The version is raised only when a load succeeds.
            if (ret)
            {
                syncState = SyncState.Normal;
                IncVersion();
            }
            else
            {
                syncState = SyncState.Failed;
            }
            return ret;
        }
        #endregion

        #region IMobileWriteSync Members

        public IAsyncTask Save(SyncCompletedHandler callback, Object userStat)
        {
            // Saves without a per-item callback.
            return Save(callback, null, userStat);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, Object userState)
        {
            AsyncTask task = GetSaveTask(completed, itemCallback, userState);
            // With delayed commit the writes wait for the manager's transaction; at commit the
            // manager runs its queued alarm save tasks as one batch.
            owner.AddTaskDelayCommit(task);
            return task;
        }

        public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, Object userState)
        {
            var multiTask = new MultiAsyncTask(completed, userState);
            // Only items reported by GetChanges get a task; when nothing has changed, the
            // MultiAsyncTask has no subtasks.
            foreach (AlarmClockItem item in GetChanges())
            {
                multiTask.Add(item.GetSaveTask(itemCallback, userState));
            }
            return multiTask;
        }
        #endregion

        #region IMobileSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Load | MobileSyncMethods.Read | MobileSyncMethods.Write;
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
        #endregion

        #region IMobileSyncCapacitability Members


        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Load | MobileSyncSupports.Save;
            }
        }
        #endregion
    }
}
