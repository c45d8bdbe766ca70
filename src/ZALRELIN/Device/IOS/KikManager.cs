/*
 * Owns all Kik data for one iOS device: the thread list, the account, and a Transaction that
 * collects save and clear tasks until they are committed. Items, threads and attachments all queue
 * their save tasks here through AddTaskDelayCommit. When a commit fires with tasks pending,
 * OnCommiting marks the message statistics dirty. ClearAll may load the threads first, then clears
 * them inside a transaction and commits. OnClearAll then sets the list's sync state from the
 * commit result. The manager also chooses which device check to run before loading or restoring,
 * based on the device's capability flags.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using System.Collections.Generic;
    using ZALRELIN.Core;
    using ZALRELIN.Device;

    /// <summary>
    /// Represents iOS kik manager for ZALRELIN
    /// </summary>
    internal class KikManager : IKikManager, IMsgResManager, IMobileResManager,
        IMobileTransaction, IDisposable, IMobilePrepareSaveSync,
        IMobilePrepareLoadSync, IMobileResLoadWay
    {
        private IOSDevice device;
        /// <summary>
        /// High-water mark for thread ids. Loaded records raise it in the KikThread constructor,
        /// and KikThreadList.Add takes ++maxThreadId for each new thread.
        /// </summary>
        internal int maxThreadId;
        /// <summary>
        /// High-water mark for message ids, shared by every thread. Loaded messages raise it, and
        /// KikMsgItemList.Add allocates ids from it.
        /// </summary>
        internal int maxMsgId;
        /// <summary>
        /// Set to true by ClearWorker when it starts a clear, and set back to false in OnClearAll
        /// whatever the commit result.
        /// </summary>
        internal bool isClearing;

        // List of thread
        private KikThreadList threads;

        private iOSKikAccount account;

        private Transaction transaction;

        internal IList<string> attachmentFiles;

        /// <summary>
        /// Initialize ZALRELIN iOS kik manager
        /// </summary>
        /// <param name="device">iOS device</param>
        public KikManager(IOSDevice device)
        {
            this.device = device;
            this.threads = new KikThreadList(this);

            this.account = new iOSKikAccount();

            this.transaction = new Transaction();
            // Commiting is subscribed once, here. Every commit therefore runs OnCommiting for the
            // life of the manager.
            this.transaction.Commiting += this.OnCommiting;
        }

        ~KikManager()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The transaction is rolled back only on an explicit Dispose. The finalizer path does
        /// nothing, so a manager that is never disposed keeps its uncommitted tasks.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.transaction.Rollback();
            }
        }

        public void MarkDirted()
        {
            this.threads.MarkDirty();
            this.threads.MarkStatDirtied();
        }

        #region IMobileTransaction Members

        public bool InTransaction
        {
            get { return this.transaction.InTransaction; }
        }

        public int BatchCount
        {
            // Always -1. Commit() passes the same -1 as its batch count.
            get { return -1; }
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
            return this.Commit(-1, null, null);
        }

        public IAsyncTask Commit(SyncCompletedHandler callback, object userState)
        {
            return this.transaction.Commit(-1, callback, userState);
        }

        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, Object userState)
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
            // DoCommit runs only when the transaction has tasks waiting to commit. An empty commit
            // leaves the statistics alone.
            if (this.transaction.CommitingTaskCount > 0)
            {
                return this.DoCommit(task, null);
            }

            return true;
        }

        private bool DoCommit(AsyncTask task, Object userState)
        {
            // Marking the statistics dirty means MsgCount recounts from the threads instead of
            // returning the cached StatItem.Count.
            this.threads.MarkStatDirtied();

            return true;
        }

        #endregion

        #region IMobileResManager Members

        /// <summary>
        /// Clear all kik data
        /// </summary>
        /// <param name="needLoad">Indicate load list when cleared all messages</param>
        /// <param name="completed">Be invoked when clear process complete</param>
        /// <param name="userState">User state object</param>
        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, Object userState)
        {
            MultiAsyncTask result = new MultiAsyncTask(completed, userState);

            // A load is queued ahead of the clear only when the caller asks for one and the thread
            // list is not already in Sync.
            if (needLoad && this.threads.SyncState != SyncState.Sync)
            {
                // Passing a null callback and state means this load reports only through the
                // surrounding composite task.
                result.Add(this.threads.GetLoadTask(null, null));
            }

            // ClearWorker does the actual clearing, wrapped in its own AsyncTask.
            result.Add(new AsyncTask(this.ClearWorker, null));

            result.Start();

            return result;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, Object userState)
        {
            return this.ClearAll(true, completed, userState);
        }

        private bool ClearWorker(AsyncTask task, Object userState)
        {
            // Nothing to do when the list is synced and already empty. The task then succeeds
            // without opening a transaction.
            if (this.threads.SyncState == SyncState.Sync && this.threads.Count == 0)
            {
                return true;
            }

            this.isClearing = true;

            this.BeginTransaction();

            // Clearing the in-memory list happens inside the transaction, so Rollback can undo it
            // if the commit is abandoned.
            this.threads.Clear();

            // Clear external files
            this.transaction.AddTask(new Kik.ClearAllKikTask(this, null, null));

            // Commits the transaction with OnClearAll as its callback, and this worker blocks
            // until that commit finishes.
            return task.WaitTaskDone(this.Commit(new SyncCompletedHandler(this.OnClearAll), null));
        }

        private void OnClearAll(Object sender, SyncCompletedEventArgs e)
        {
            // Runs whatever the result is, so isClearing never stays set after a failed clear.
            this.threads.MarkStatDirtied();
            this.isClearing = false;

            if (e.Result == SyncResult.Finished)
            {
                // Only a Finished commit accepts the changes and bumps the version. Any other
                // result leaves the list UnSync, so it must be loaded again.
                this.threads.AcceptChanges();
                this.threads.IncVersion();
                this.threads.SyncState = SyncState.Sync;
            }
            else
            {
                this.threads.SyncState = SyncState.UnSync;
            }
        }

        #endregion

        #region IMobilePrepareLoadSync Members

        /// <summary>
        /// Check whether backuped files have changed
        /// </summary>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed,
            Object userState)
        {
            // Returns null when no check is started: for ChangeAccount, and for devices that
            // report SupportFileRelay. In those cases this code never invokes completed.
            if (purpose == PurposeOfPrepareLoad.ChangeAccount)
            {
                return null;
            }

            if (!device.BaseDevice.Info.SupportFileRelay)
            {
                var task = new Protocols.IOSBackupCheckLoadTask(device, completed, userState);
                task.Start();

                return task;
            }

            return null;
        }

        #endregion

        #region IMobilePrepareSaveSync Members

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, Object userState)
        {
            // ChangeAccount and RestoreAsNew only need loaded threads: a synced list gets an
            // already-succeeded DummyAsyncTask, otherwise the threads are loaded. RestoreReplace
            // clears everything, loading first. Any other purpose throws.
            switch (purpose)
            {
                case PurposeOfPrepareSave.ChangeAccount:
                case PurposeOfPrepareSave.RestoreAsNew:
                    if (this.threads.SyncState == SyncState.Sync)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return this.threads.Load(completed, userState);
                    }
                case PurposeOfPrepareSave.RestoreReplace:
                    return this.ClearAll(true, completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, Object userState)
        {
            // BackupCompare never runs a check. For other purposes, needCheck is true only without
            // file relay and when the purpose is not RestoreReplace. For example, RestoreReplace
            // on a device with HasAtcBackDoor gives needCheck false and returns null.
            if (purpose != PurposeOfPrepareSave.BackupCompare)
            {
                bool needCheck = !this.device.BaseDevice.Info.SupportFileRelay &&
                    purpose != PurposeOfPrepareSave.RestoreReplace;

                // Without HasAtcBackDoor the restore check always starts, with needCheck passed
                // in. With the back door, a backup load check starts only when needCheck is true.
                if (!this.device.BaseDevice.Info.HasAtcBackDoor)
                {
                    var task = new Protocols.IOSRestoreCheckSaveTask(this.device, needCheck, completed, userState);
                    task.Start();

                    return task;
                }
                else if (needCheck)
                {
                    var task = new Protocols.IOSBackupCheckLoadTask(this.device, completed, userState);
                    task.Start();

                    return task;
                }
            }

            return null;
        }

        #endregion

        #region IMobileResLoadWay Members

        public MobileResLoadWays LoadWays
        {
            // Kik data can be loaded from a companion file or from a backup.
            get { return (MobileResLoadWays)(MobileResLoadWays.CompanionFile | MobileResLoadWays.Backup); }
        }
        #endregion

        public IOSDevice Device
        {
            get { return this.device; }
        }

        IKikAccount IKikManager.Account
        {
            get { return this.account; }
        }

        public iOSKikAccount Account
        {
            get { return this.account; }
        }

        IMsgThreadList IMsgResManager.Threads
        {
            get { return this.threads; }
        }

        public KikThreadList Threads
        {
            get { return this.threads; }
        }

        public int MsgCount
        {
            get
            {
                // A clean StatItem is trusted as is. Once it is dirtied, messages are counted from
                // the threads instead.
                if (!this.Threads.StatItem.IsDirtied)
                {
                    return this.Threads.StatItem.Count;
                }

                var count = 0;

                // An unsynced list reports 0 rather than a partial sum.
                if (this.threads.SyncState == SyncState.Sync)
                {
                    foreach (var thread in this.threads)
                    {
                        count += thread.Items.Count;
                    }
                }

                return count;
            }
        }
    }
}
