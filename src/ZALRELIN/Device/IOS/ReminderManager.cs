/*
 * Coordinates reminder work for one iOS device. It owns the ReminderList and a Transaction that
 * holds save and clear tasks until Commit. When the transaction commits, OnCommiting gathers the
 * queued SyncRemindersAsyncTask entries and runs them together as one SaveRemindersItemTask.
 * ClearAll first reloads the list. Unless that leaves a synced, empty list, it then clears the
 * list and commits a ClearAllRemindersListTask. The prepare and check methods choose, per purpose,
 * between loading, clearing, returning a finished dummy task, starting a backup or restore check
 * task, or returning null.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Reminders;

namespace ZALRELIN.Device.IOS
{
    class ReminderManager : IReminderManager
    {
        IOSDevice device;
        ReminderList reminders;
        /// <summary>
        /// Shared by every AddTask and AddTaskDelayCommit call. Dispose(true) rolls back whatever
        /// it still holds.
        /// </summary>
        Transaction transaction = new Transaction();
        /// <summary>
        /// True only while ClearWorker is clearing and waiting on its commit. It is exposed through
        /// IsClearing.
        /// </summary>
        bool isClearing = false;
        long dbSize;

        public ReminderManager(IOSDevice device)
        {
            this.device = device;
            this.reminders = new ReminderList(this);
            this.transaction.Commiting += new AsyncTaskWorkCallback(OnCommiting);
        }

        /// <summary>
        /// The finalizer passes false, which skips the rollback, so pending tasks are rolled back
        /// only through an explicit Dispose.
        /// </summary>
        ~ReminderManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.transaction.Rollback();
            }
        }


        #region IReminderManager members
        IReminderList IReminderManager.Reminders
        {
            get { return this.reminders; }
        }

        public ReminderList Reminders
        {
            get { return this.reminders; }
        }

        public IOSDevice Device
        {
            get { return this.device; }
        }
        #endregion
        public void MarkDirted()
        {
            this.reminders.SyncState = SyncState.Dirty;
        }
        #region IMobileTransaction members

        public bool InTransaction
        {
            get { return this.transaction.InTransaction; }
        }

        public bool BeginTransaction()
        {
            this.transaction.Begin();
            return true;
        }

        public void Rollback()
        {
            this.transaction.Rollback();
        }

        public IAsyncTask Commit()
        {
            // A batch count of -1 matches BatchCount and is passed on to the transaction
            // unchanged.
            return Commit(-1, null, null);
        }

        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            return this.transaction.Commit(batchCount, callback, userState);
        }

        public int BatchCount
        {
            get { return -1; }
        }
        #endregion

        #region internal members

        internal bool IsClearing
        {
            get { return this.isClearing; }
        }

        internal void AddTask(AsyncTask task)
        {
            this.transaction.AddTask(task);
        }
        internal void AddTaskDelayCommit(AsyncTask task)
        {
            this.transaction.AddTaskDelayCommit(task);
        }


        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
        {
            return this.transaction.WaitCommit(callback, userState);
        }

        /// <summary>
        /// Returns true at once when nothing is queued, so an empty commit succeeds without running
        /// a save.
        /// </summary>
        private bool OnCommiting(AsyncTask task, object userState)
        {
            return (this.transaction.CommitingTaskCount <= 0) || DoCommit(task, null);
        }

        private bool DoCommit(AsyncTask task, object userState)
        {
            bool done = true;

            // Only queued tasks of type SyncRemindersAsyncTask are gathered here. If there are
            // none, done stays true.
            ICollection<SyncRemindersAsyncTask> saveTasks = this.transaction.GetCommitingTasks<SyncRemindersAsyncTask>();
            if (saveTasks.Count > 0)
            {
                // All gathered tasks run inside one SaveRemindersItemTask, which takes the whole
                // progress weight of the commit task.
                done = task.ExecuteTask(new SaveRemindersItemTask(this, saveTasks, null, null), 1.0f);
            }

            return done;
        }
        #endregion
        #region IMobileResManager members
        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
        {
            MultiAsyncTask clearAllTask = new MultiAsyncTask(completed, userState);
            // Loading first brings the list up to date, so ClearWorker can tell whether the device
            // already has no reminders.
            clearAllTask.Add(this.reminders.GetLoadTask(null, null));
            clearAllTask.Add(new AsyncTask(ClearWorker, null));
            clearAllTask.Start();
            return clearAllTask;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return ClearAll(true, completed, userState);
        }

        private bool ClearWorker(AsyncTask task, object userState)
        {
            bool done = false;
            // A synced, empty list means there is nothing to clear, so no transaction is opened
            // and the step reports success.
            if (this.reminders.SyncState == SyncState.Synced && this.reminders.Count == 0)
                done = true;
            else
            {
                isClearing = true;

                BeginTransaction();

                this.reminders.Clear();
                transaction.AddTask(new ClearAllRemindersListTask(this, null, null));

                // WaitTaskDone blocks this worker until the commit finishes, so isClearing stays
                // true for the whole commit. OnClearAll then sets the final SyncState.
                done = task.WaitTaskDone(Commit(-1, new SyncCompletedHandler(OnClearAll), null));
                isClearing = false;
            }
            return done;
        }

        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeeded)
            {
                this.reminders.AcceptChanges();
                // After a successful clear, accepting changes, bumping the version and setting
                // Synced mark the empty list as matching the device. On failure only the state
                // changes, to Unknown.
                this.reminders.IncVersion();
                this.reminders.SyncState = SyncState.Synced;
            }
            else
                this.reminders.SyncState = SyncState.Unknown;
        }

        #endregion
        #region IMobilePrepareLoadSync Members

        /// <summary>
        /// Restore returns null, so no check runs. Every other purpose starts an
        /// IOSBackupCheckLoadTask at once.
        /// </summary>
        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareLoad.Restore:
                    {
                        return null;
                    }
                default:
                    {
                        var asyncTask = new Protocols.IOSBackupCheckLoadTask(device, completed, userState);
                        asyncTask.Start();
                        return asyncTask;
                    }
            }
        }
        #endregion
        #region IMobilePrepareSaveSync Members
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Restore:
                case PurposeOfPrepareSave.Import:
                    {
                        // A list that is already synced is reported as ready through a dummy
                        // successful task. Otherwise a full load is started and returned.
                        if (this.reminders.SyncState == SyncState.Synced)
                            return new DummyAsyncTask(true, completed, userState);
                        return this.reminders.Load(completed, userState);
                    }
                case PurposeOfPrepareSave.Clear:
                    {
                        return ClearAll(false, completed, userState);
                    }
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }
        /// <summary>
        /// SwitchLink returns null. Any other purpose starts an IOSRestoreCheckSaveTask at once.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.SwitchLink:
                    {
                        return null;
                    }
                default:
                    {
                        var asyncTask = new Protocols.IOSRestoreCheckSaveTask(device, completed, userState);
                        asyncTask.Start();
                        return asyncTask;
                    }
            }
        }

        #endregion

        #region IMobileResLoadWay Members
        public MobileResLoadWays LoadWays
        {
            get { return MobileResLoadWays.Device; }
        }
        #endregion

        #region IMobileResDBSize Members
        public long DBSize
        {
            get { return this.dbSize; }
            internal set { this.dbSize = value; }
        }
        #endregion
    }
}
