/*
 * Coordinates an iOS device's alarms. It owns the alarm list and a Transaction through which alarm
 * writes are queued. When the transaction commits, OnCommiting gathers the queued
 * SyncAlarmClockAsyncTask tasks and runs them together as one SaveAlarmClockTask. ClearAll can
 * load the list first, then empties it, commits a clear-all task and sets the list's state from
 * the result. The prepare and check methods decide per purpose whether to load, clear, or start a
 * backup or restore check before the caller reads or writes.
 */
using System;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.AlarmClocks;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// iOS设备的闹钟管理器
    /// </summary>
    internal class AlarmClockManager : IAlarmClockManager
    {
        private IOSDevice device;
        private AlarmClockList items;

        private Transaction transaction;
        private long dbSize;

        public AlarmClockManager(IOSDevice device)
        {
            this.device = device;
            // Passing this manager as owner lets the list and its items reach the device and queue
            // tasks on the transaction.
            this.items = new AlarmClockList(this);
            transaction = new Transaction();
            // Every commit of the transaction goes through OnCommiting.
            transaction.Commiting += OnCommiting;
        }

        #region IAlarmClockManager Members

        public IOSDevice Device
        {
            get { return device; }
        }

        public IAlarmClockList Alarms
        {
            get { return items; }
        }

        #endregion

        /// <summary>
        /// PrepareSave and ClearAll treat any state other than Normal as needing a reload, so
        /// marking Dirty forces a fresh load before the next transfer, backup or clear.
        /// </summary>
        public void MarkDirted()
        {
            items.SyncState = SyncState.Dirty;
        }

        #region Implements IMobileTransaction
        public bool InTransaction
        {
            get { return transaction.InTransaction; }
        }

        public bool BeginTransaction()
        {
            transaction.Begin();
            // Reports success every time.
            return true;
        }

        public void Rollback()
        {
            transaction.Rollback();
        }

        public int BatchCount
        {
            get { return -1; }
        }

        public IAsyncTask Commit()
        {
            // Commits with batch count -1, the same value BatchCount reports, and with no
            // callback.
            return Commit(-1, null, null);
        }

        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            return transaction.Commit(batchCount, callback, userState);
        }

        internal void AddTask(AsyncTask task)
        {
            transaction.AddTask(task);
        }

        internal void AddTaskDelayCommit(AsyncTask task)
        {
            transaction.AddTaskDelayCommit(task);
        }

        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
        {
            return transaction.WaitCommit(callback, userState);
        }

        private bool OnCommiting(AsyncTask task, object userState)
        {
            // When no tasks are being committed, the commit succeeds without doing any work;
            // otherwise the result of DoCommit decides.
            return transaction.CommitingTaskCount <= 0 || DoCommit(task, null);
        }

        private bool DoCommit(AsyncTask task, object userState)
        {
            bool ret = true;

            // Only tasks of type SyncAlarmClockAsyncTask are collected, and they are all handed to
            // one SaveAlarmClockTask.
            var saveTasks = this.transaction.GetCommitingTasks<SyncAlarmClockAsyncTask>();
            if (saveTasks.Count > 0)
            {
                // When no such tasks are found, ret stays true.
                ret = task.ExecuteTask(new SaveAlarmClockTask(this, saveTasks, null, null), 1.0);
            }

            return ret;
        }

        #endregion

        #region Implements IMobileResManager

        public MobileResLoadWays LoadWays
        {
            get { return MobileResLoadWays.Recovery; }
        }

        public long DBSize
        {
            get { return dbSize; }
            // Set by AlarmClockList after it opens the alarm database during a load.
            internal set { dbSize = value; }
        }

        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // The load is added only when the caller asks for it and the list is not already
            // Normal, so a current list is not fetched again.
            if (needLoad
                && items.SyncState != SyncState.Normal)
            {
                task.Add(items.GetLoadTask(null, null));
            }
            // The clear step is added after any load, inside the same MultiAsyncTask.
            task.Add(new AsyncTask(ClearWorker, null));
            task.Start();
            return task;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return ClearAll(true, completed, userState);
        }

        private bool ClearWorker(AsyncTask task, object userState)
        {
            bool ret = false;
            // A loaded list that is already empty needs no write to the device, so the step
            // succeeds at once.
            if (this.items.SyncState == SyncState.Normal && this.items.Count == 0)
            {
                ret = true;
            }
            else
            {
                // The transaction is begun before the list is cleared, so the removals and the
                // clear-all task belong to the same commit; the worker then waits for that commit
                // and returns its result.
                this.BeginTransaction();
                this.items.Clear();
                this.transaction.AddTask(new ClearAllAlarmClockTask(this, null, null));
                ret = task.WaitTaskDone(this.Commit(-1, OnClearAll, null));
            }
            return ret;
        }

        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Completed)
            {
                // On success the removals are accepted, so the empty list has no pending changes,
                // and its version is raised.
                this.items.AcceptChanges();
                this.items.IncVersion();
                this.items.SyncState = SyncState.Normal;
            }
            else
            {
                this.items.SyncState = SyncState.Failed;
            }
        }
        #endregion

        #region Implements IMobilePrepareLoadSync

        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                // Viewing needs no preparation, so the caller gets null instead of a task.
                case PurposeOfPrepareLoad.ToView:
                    return null;
                default:
                    IOSBackupCheckLoadTask task = new IOSBackupCheckLoadTask(device, completed, userState);
                    task.Start();
                    return task;
            }
        }
        #endregion

        #region Implements IMobilePrepareSaveSync

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                // Transfer and backup need a current list: a list not in Normal state is reloaded,
                // and otherwise a dummy task built with true is returned.
                case PurposeOfPrepareSave.DataTransfer:
                case PurposeOfPrepareSave.Backup:
                    if (items.SyncState != SyncState.Normal)
                    {
                        return items.Load(completed, userState);
                    }
                    return new DummyAsyncTask(true, completed, userState);
                // Restore loads the list if needed and then clears every alarm.
                case PurposeOfPrepareSave.Restore:
                    return ClearAll(true, completed, userState);
                default:
                    // Any other purpose throws, ToEdit included.
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                // Editing needs no check, so the caller gets null; every other purpose starts a
                // restore check on the device.
                case PurposeOfPrepareSave.ToEdit:
                    return null;
                default:
                    IOSRestoreCheckSaveTask task = new IOSRestoreCheckSaveTask(device, completed, userState);
                    task.Start();
                    return task;
            }
        }
        #endregion
    }
}
