/*
 * Manages Line chat data on an iOS device. It owns the LineThreadList, the counters that hand out
 * new thread and message ids, and one Transaction into which threads, messages and attachments
 * queue their save tasks. Callers begin a transaction, make changes, then Commit, and the
 * Commiting hook marks the statistics stale so MsgCount recounts. ClearAll loads the threads if
 * needed, clears them, commits a ClearAllLineTask and sets the list's sync state from the result.
 * CheckLoad, PrepareSave and CheckSave choose backup or restore check tasks from the device's
 * capability flags.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using ZALRELIN.Core;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Line;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class LineManager : ILineManager
    {
        private IOSDevice device;
        /// <summary>
        /// Highest thread id seen. LineThread raises it when built from a record, and
        /// LineThreadList.Add pre-increments it. E.g., after loading records with ids 3 and 7, the
        /// next new thread gets 8.
        /// </summary>
        internal int maxThreadId;
        /// <summary>
        /// The same scheme for message ids, shared across all threads. LineMsgItem raises it from
        /// records, and the LineMsgItemList Add methods pre-increment it.
        /// </summary>
        internal int maxMsgId;
        private LineThreadList threads;

        private Transaction transaction;
        internal IList<string> attachmentFiles;

        public LineManager(IOSDevice device)
        {
            this.device = device;
            this.threads = new LineThreadList(this);

            this.transaction = new Transaction();
            // Hooked once here so that every commit of this transaction runs OnCommiting.
            this.transaction.Commiting += OnCommiting;
        }

        /// <summary>
        /// The finalizer passes false, so pending work is rolled back only through Dispose().
        /// </summary>
        ~LineManager()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Discards whatever is still queued in the transaction.
                this.transaction.Rollback();
            }
        }

        /// <summary>
        /// Marks both the list and its statistics dirty, so the next MsgCount recounts from the
        /// loaded threads.
        /// </summary>
        public void MarkDirted()
        {
            this.threads.MarkDirty();
            this.threads.MarkStatDirtied();
        }

        #region ITransaction Members

        public bool InTransaction
        {
            get
            {
                return this.transaction.InTransaction;
            }
        }

        public int BatchCount
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Always reports true; it does not check whether a transaction was already open.
        /// </summary>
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
            // Passes batch count -1, the same value the callback overload gives the transaction.
            return this.Commit(-1,null, null);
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

        /// <summary>
        /// Used by the Save methods of threads, messages and attachments, so their tasks go to the
        /// transaction rather than running on their own.
        /// </summary>
        internal void AddTaskDelayCommit(AsyncTask task)
        {
            this.transaction.AddTaskDelayCommit(task);
        }


        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
        {
            return this.transaction.WaitCommit(callback, userState);
        }

        /// <summary>
        /// Called by the transaction while committing. When no tasks are being committed it returns
        /// true without touching the statistics; otherwise DoCommit marks them stale.
        /// </summary>
        private bool OnCommiting(AsyncTask task, object userState)
        {
            if (this.transaction.CommitingTaskCount <= 0)
                return true;

            return this.DoCommit(task, null);
        }

        private bool DoCommit(AsyncTask task, object userState)
        {
            // Cached counts may no longer match after saved changes, so MsgCount will recount.
            this.threads.MarkStatDirtied();
            return true;
        }
        #endregion

        #region IMobileResManager Members

        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
        {
            // Collects an optional load task and then ClearWorker, and reports to completed when
            // the combined task finishes.
            MultiAsyncTask mutilTask = new MultiAsyncTask(completed, userState);
            // Loading first gives the list the device's threads before they are cleared, so their
            // removal is tracked. It is skipped when the list is already synchronized.
            if (needLoad && this.threads.SyncState != SyncState.Synchronized)
            {
                mutilTask.Add(this.threads.GetLoadTask(null, null));
            }
            mutilTask.Add(new AsyncTask(ClearWorker, null));
            mutilTask.Start();
            return mutilTask;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return this.ClearAll(true, completed, userState);
        }

        private bool ClearWorker(AsyncTask task, object userState)
        {
            // There is nothing to clear when the list is synchronized and empty, so no transaction
            // is opened.
            if (this.threads.SyncState == SyncState.Synchronized && this.threads.Count == 0)
            {
                return true;
            }

            this.BeginTransaction();
            this.threads.Clear();
            // Queued with AddTask, not the delayed variant, alongside the cleared list's changes.
            this.transaction.AddTask(new ClearAllLineTask(this, null, null));
            // Holds this worker until the commit task is done. OnClearAll runs as that commit's
            // callback.
            return task.WaitTaskDone(this.Commit(OnClearAll, null));
        }

        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            // Statistics are marked stale whether or not the clear succeeded.
            this.threads.MarkStatDirtied();
            if (e.Result == SyncResult.Success)
            {
                // On success the cleared state becomes the accepted baseline and the version is
                // bumped. On failure the list is set to InvalidState, so it no longer counts as
                // Synchronized for ClearAll, PrepareSave or MsgCount.
                this.threads.AcceptChanges();
                this.threads.IncVersion();
                this.threads.SyncState = SyncState.Synchronized;
            }
            else
            {
                this.threads.SyncState = SyncState.InvalidState;
            }
        }
        #endregion

        #region IMobilePrepareLoadSync Members

        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            // A backup check task is started for any purpose except BackupLink, and only when the
            // device lacks file relay support. Otherwise null is returned.
            if (purpose != PurposeOfPrepareLoad.BackupLink && !this.device.BaseDevice.Info.SupportFileRelay)
            {
                IOSBackupCheckLoadTask checkLoadTask = new IOSBackupCheckLoadTask(this.device, completed, userState);
                checkLoadTask.Start();
                return checkLoadTask;
            }
            return null;
        }
        #endregion

        #region IMobilePrepareSaveSync Members

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // BackupUnlink and RestoreLink need the threads loaded: an already synchronized list
            // gets a DummyAsyncTask finishing with true, and any other list gets a real load.
            // RestoreUnlink clears everything, loading first if needed. Any other purpose, Save
            // included, throws.
            switch (purpose)
            {
                case PurposeOfPrepareSave.BackupUnlink:
                case PurposeOfPrepareSave.RestoreLink:
                    if (this.threads.SyncState == SyncState.Synchronized)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return this.threads.Load(completed, userState);
                    }
                case PurposeOfPrepareSave.RestoreUnlink:
                    return this.ClearAll(true,completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            if (purpose != PurposeOfPrepareSave.Save)
            {
                // Backing up first is wanted when the device has no file relay, except for
                // RestoreUnlink.
                bool shouldSaveBackupFirst = !this.device.BaseDevice.Info.SupportFileRelay && purpose != PurposeOfPrepareSave.RestoreUnlink;
                // Without the back door flag, the restore check task starts and is told whether to
                // back up first. With the flag, only the backup check runs, and only when backing
                // up is wanted. Save, and the flagged case without a backup, return null.
                if (!this.device.BaseDevice.Info.HasAtcBackDoor)
                {
                    IOSRestoreCheckSaveTask checkSaveTask = new IOSRestoreCheckSaveTask(this.device, shouldSaveBackupFirst, completed, userState);
                    checkSaveTask.Start();
                    return checkSaveTask;
                }
                else // backup first
                {
                    if(shouldSaveBackupFirst)
                    {
                        IOSBackupCheckLoadTask checkLoadTask = new IOSBackupCheckLoadTask(this.device, completed, userState);
                        checkLoadTask.Start();
                        return checkLoadTask;
                    }
                }
            }
            return null;
        }
        #endregion

        #region IMobileResLoadWay Members

        public MobileResLoadWays LoadWays
        {
            get
            {
                return MobileResLoadWays.Synchronous | MobileResLoadWays.FormFile;
            }
        }
        #endregion

        public IOSDevice Device
        {
            get
            {
                return this.device;
            }
        }

        #region IMsgResManager Members

        IMsgThreadList IMsgResManager.Threads
        {
            get { return this.threads; }
        }

        #endregion

        public LineThreadList Threads
        {
            get { return this.threads; }
        }


        #region IMobileStatistics Members

        public int MsgCount
        {
            get
            {
                // While the cached statistics are dirty, the count is rebuilt by summing each
                // thread's messages, and it is 0 unless the threads are synchronized. Otherwise
                // the cached count is returned. E.g., threads holding 4 and 6 messages give 10.
                if (this.threads.StatItem.IsDirtied)
                {
                    int count = 0;
                    if (this.threads.SyncState == SyncState.Synchronized)
                    {
                        foreach (LineThread thread in this.threads)
                        {
                            count += thread.Items.Count;
                        }
                    }
                    return count;
                }
                else
                {
                    return this.threads.StatItem.Count;
                }
            }
        }

        #endregion

    }
}
