/*
 * Coordinates the Viber data of one iOS device: a ViberThreadList of message threads, a
 * ViberCallLogList of calls, and one Transaction that holds their save tasks until Commit runs
 * them. When the transaction raises Commiting with pending tasks, the thread statistics are marked
 * dirty so that MsgCount recounts them. ClearAll can load the threads first, then empties the list
 * in memory and commits a ClearAllViberTask, and OnClearAll records the outcome in the thread
 * list's sync state. PrepareSave, CheckSave and CheckLoad choose which load, clear or check task
 * to start before a backup, restore or load, and the two check methods return null when they start
 * none.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Core;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Viber;

namespace ZALRELIN.Device.IOS
{
    internal class ViberManager : IViberManager
    {
        private IOSDevice device;

        internal int maxThreadId;
        internal int maxMsgId;
        internal bool isClearing;
        private ViberThreadList threads;
        private ViberCallLogList callList;
        /// <summary>
        /// One transaction is shared by the thread list and the call list through AddTask and
        /// AddTaskDelayCommit; the constructor hooks OnCommiting to its Commiting event.
        /// </summary>
        private Transaction transaction;

        internal IList<string> attachmentFiles;

        public ViberManager(IOSDevice device)
        {
            this.device = device;
            this.threads = new ViberThreadList(this);
            this.callList = new ViberCallLogList(this);
            this.transaction = new Transaction();
            this.transaction.Commiting += new AsyncTaskWorkCallback(OnCommiting);
        }

        ~ViberManager()
        {
            // The finalizer passes false, so Rollback happens only through an explicit Dispose.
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
                // Dispose managed resources.
                transaction.Rollback();
            }
        }

        #region IMobileResManager members
        public void MarkDirted()
        {
            threads.MarkDirty();
            threads.MarkStatDirtied();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Get owner device
        /// </summary>
        public IOSDevice Device
        {
            get { return this.device; }
        }

        public bool InTransaction
        {
            get { return this.transaction.InTransaction; }
        }

        /// <summary>
        /// Fixed at -1, the same batch count that the parameterless Commit passes on.
        /// </summary>
        public int BatchCount { get { return -1; } }

        public MobileResLoadWays LoadWays
        {
            get { return MobileResLoadWays.File | MobileResLoadWays.Backup; }
        }

        IViberCallLogList IViberManager.CallLogs
        {
            get { return this.callList; }
        }
        public ViberCallLogList CallLogs
        {
            get { return this.callList; }
        }

        IMsgThreadList IMsgResManager.Threads
        {
            get
            {
                return this.threads;
            }
        }

        public ViberThreadList Threads
        {
            get
            {
                return this.threads;
            }
        }

        public int MsgCount
        {
            get
            {
                // While the statistics are clean, the cached count is returned. Once they are
                // dirty, the messages are summed across threads, but only when the threads are
                // synchronized, so the count is 0 otherwise. For example, two loaded threads
                // holding 3 and 4 messages give 7.
                if (!this.threads.StatItem.IsDirtied)
                {
                    return this.threads.StatItem.Count;
                }
                else
                {
                    int count = 0;
                    if (this.threads.SyncState == SyncState.Synchronized)
                    {
                        foreach (ViberThread thread in this.threads)
                        {
                            count += thread.Items.Count;
                        }
                    }
                    return count;
                }
            }
        }

        #endregion

        #region Transactions

        public bool BeginTransaction()
        {
            this.transaction.Begin();
            // Always reports true; this method itself has no failing path.
            return true;
        }

        public void Rollback()
        {
            this.transaction.Rollback();
        }

        public IAsyncTask Commit()
        {
            return Commit(-1, null, null);
        }

        public IAsyncTask Commit(SyncCompletedHandler callback, object userState)
        {
            return this.transaction.Commit(-1, callback, userState);
        }

        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState)
        {
            return this.transaction.Commit(batchCount, callback, userState);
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

        private bool OnCommiting(AsyncTask task, object userState)
        {
            // Always returns true, so the commit goes ahead either way; the thread statistics are
            // marked dirty only when the commit has tasks to run.
            return this.transaction.CommitingTaskCount <= 0 || DoCommit(task, null);
        }

        private bool DoCommit(AsyncTask task, object userState)
        {
            this.threads.MarkStatDirtied();
            return true;
        }

        #endregion

        #region Clear
        /// <summary>
        /// Clear all data in messages calls
        /// </summary>
        /// <param name="completed">Complete handler</param>
        /// <param name="userState">User state</param>
        /// <returns>AsyncTask that clear data</returns>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return ClearAll(true, completed, userState);
        }

        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
        {
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            // The thread load is added ahead of ClearWorker only when loading was requested and
            // the threads are not yet synchronized.
            if (needLoad && this.threads.SyncState != SyncState.Synchronized)
            {
                task.Add(this.threads.GetLoadTask(null, null));
            }
            task.Add(new AsyncTask(ClearWorker, null));
            task.Start();
            return task;
        }

        private bool ClearWorker(AsyncTask task, object userState)
        {
            // A synchronized, empty thread list has nothing to clear, so this succeeds without
            // opening a transaction.
            if (this.threads.SyncState == SyncState.Synchronized && this.threads.Count == 0)
            {
                return true;
            }

            // Steps run in this order: open the transaction, empty the list in memory, queue the
            // device-side delete, then commit and wait. OnClearAll then accepts the changes or
            // marks the state Unknown.
            BeginTransaction();
            this.threads.Clear();
            this.transaction.AddTask(new ClearAllViberTask(this, null, null));
            // The clear's result is the result of waiting on the commit task.
            return task.WaitTaskDone(Commit(new SyncCompletedHandler(OnClearAll), null));
        }

        void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            // The statistics are marked dirty on both outcomes, so MsgCount recounts after any
            // clear.
            this.threads.MarkStatDirtied();
            if (e.Result == SyncResult.Succeeded)
            {
                // Accepting the changes stops the removed threads from being seen as pending
                // changes later.
                this.threads.AcceptChanges();
                this.threads.IncVersion();
                this.threads.SyncState = SyncState.Synchronized;
            }
            else
            {
                this.threads.SyncState = SyncState.Unknown;
            }
        }

        #endregion

        #region IMobilePrepareSaveSync Members

        /// <summary>
        /// Prepare work before save
        /// </summary>
        /// <param name="purpose">Save purpose</param>
        /// <param name="completed">This callback will invoked when asynctask complete</param>
        /// <param name="userState">User state</param>
        /// <returns>AysncTask that do save prepare work</returns>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.FullBackup:                               // Full backup.
                case PurposeOfPrepareSave.IncrementBackup:                          // Increment backup
                    // A backup needs the threads loaded, so a load is started unless they are
                    // already synchronized.
                    if (this.threads.SyncState != SyncState.Synchronized)           // we should load before backup
                    {
                        return this.threads.Load(completed, userState);
                    }
                    else
                    {
                        // Returns a DummyAsyncTask built with true, so the caller still receives a
                        // task and a completion callback.
                        return new DummyAsyncTask(true, completed, userState);      //already synchronized
                    }
                case PurposeOfPrepareSave.Restore:
                    // A restore first clears the existing Viber data, loading the threads
                    // beforehand if they are not synchronized.
                    return ClearAll(true, completed, userState);
                default:
                    // Sync and any other purpose are rejected here.
                    throw new ArgumentOutOfRangeException("Purpose");
            }

        }

        /// <summary>
        /// check repair after save before send to device
        /// </summary>
        /// <param name="purpose">save purpuose</param>
        /// <param name="completed">user defined callback</param>
        /// <param name="userState">user state</param>
        /// <returns></returns>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            if (purpose != PurposeOfPrepareSave.Sync)
            {
                // For example, a FullBackup on a device without SupportFileRelay gives true, while
                // a Restore always gives false.
                bool checkBackup = !this.device.BaseDevice.Info.SupportFileRelay && purpose != PurposeOfPrepareSave.Restore;

                // Without HasAtcBackDoor, the restore check always runs and carries checkBackup;
                // with it, only the backup check runs, and only when checkBackup is true.
                if (!this.device.BaseDevice.Info.HasAtcBackDoor)
                {
                    Protocols.IOSRestoreCheckSaveTask restoreTask = new Protocols.IOSRestoreCheckSaveTask(this.device, checkBackup, completed, userState);
                    restoreTask.Start();
                    return restoreTask;
                }
                else if (checkBackup)
                {
                    Protocols.IOSBackupCheckLoadTask backupTask = new Protocols.IOSBackupCheckLoadTask(this.device, completed, userState);
                    backupTask.Start();
                    return backupTask;
                }
            }

            // Null means no check was started; the Sync purpose always reaches this line.
            return null;
        }
        #endregion

        #region IMobilePrepareLoadSync Members
        /// <summary>
        /// check repair before load from device
        /// </summary>
        /// <param name="purpose">load purpuose</param>
        /// <param name="completed">user defined callback</param>
        /// <param name="userState">user state</param>
        /// <returns></returns>
        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            // A backup check runs before every load except a Backup-purpose load or one on a
            // device that supports file relay.
            if (purpose != PurposeOfPrepareLoad.Backup
                && !this.device.BaseDevice.Info.SupportFileRelay)
            {
                Protocols.IOSBackupCheckLoadTask task = new Protocols.IOSBackupCheckLoadTask(this.device, completed, userState);
                task.Start();
                return task;
            }
            return null;
        }
        #endregion
    }
}
