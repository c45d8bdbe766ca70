/*
 * Manages an iOS device's call log. It owns the CallItemList and a Transaction whose Commiting
 * event gathers queued call-log saves into one SaveCallLogTask. Saves are queued with delayed
 * commit and run only when Commit is called. Clearing can load the list first, then empties it
 * inside a transaction with a ClearAllCallListTask, and the commit callback marks the list Sync or
 * Failed. Backup and restore prepare and check calls load the list, clear it or start device check
 * tasks, depending on purpose.
 */
using System.Collections.Generic;

using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Calllog;

namespace ZALRELIN.Device.IOS
{
    internal class CallManager : ICallManager, IMobileResManager, IMobilePrepareSaveSync, IMobileTransaction, IMobileResLoadWay, IMobileResDBSize, IMobilePrepareLoadSync
    {
        private IOSDevice device;
        private CallItemList callList;
        private Transaction transaction;

        /// <summary>
        /// Subscriptions are accepted and discarded, so no handler is stored or raised.
        /// </summary>
        public event CallInEventHandler CallInNotification
        {
            add { }
            remove { }
        }

        public CallManager(IOSDevice device)
        {
            this.device = device;
            callList = new CallItemList(this);
            transaction = new Transaction();

            // With this hook, each commit of the transaction runs OnCommiting, which is where
            // queued call-log saves execute.
            transaction.Commiting += OnCommiting;
        }

        ~CallManager()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Rollback happens only through explicit Dispose; the finalizer path leaves the
        /// transaction alone, because other managed objects must not be used during finalization.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                transaction.Rollback();
            }
        }

        /// <summary>
        /// Setting Changed makes ClearAll with needLoad and PrepareSave's merge cases reload,
        /// because both treat any state other than Sync as needing a load.
        /// </summary>
        public void MarkDirted()
        {
            callList.SyncState = SyncState.Changed;
        }

        #region ICallManager Members

        ICallItemList ICallManager.CallLog
        {
            get { return callList; }
        }

        public CallItemList CallLog
        {
            get { return this.callList; }
        }

        public IOSDevice Device
        {
            get { return device; }
        }

        public IAsyncTask Hangup(SyncCompletedHandler completed)
        {
            throw new System.NotSupportedException();
        }

        public CallCapacitabilities Capacitabilities
        {
            get { return CallCapacitabilities.DoNotSupportCalling; }
        }

        #endregion

        #region IMobileTransaction 成员

        public bool InTransaction
        {
            get
            {
                return this.transaction.InTransaction;
            }
        }

        public bool BeginTransaction()
        {
            this.transaction.Begin();
            return true;
        }

        public void Rollback()
        {
            transaction.Rollback();
        }

        public IAsyncTask Commit()
        {
            // Passes -1, the same value BatchCount reports, with no callback or state.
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
            // With nothing queued there is nothing to save, and the commit counts as successful.
            if (transaction.CommitingTaskCount <= 0)
            {
                return true;
            }

            return DoCommit(task, null);
        }

        private bool DoCommit(AsyncTask task, object userState)
        {
            bool success = true;
            // Only queued SyncCallLogAsyncTask instances are collected; they are saved together by
            // one SaveCallLogTask that gets the full progress weight.
            ICollection<SyncCallLogAsyncTask> calllogTasks = transaction.GetCommitingTasks<SyncCallLogAsyncTask>();
            if (calllogTasks.Count > 0)
            {
                success = task.ExecuteTask(new SaveCallLogTask(this, calllogTasks, null, null), 1d);
            }

            return success;
        }

        public int BatchCount
        {
            get { return -1; }
        }
        #endregion

        #region IMobileResManager 成员

        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState)
        {
            MultiAsyncTask multiTask = new MultiAsyncTask(completed, userState);

            // The load is skipped when the list is already Sync; otherwise its load task is added
            // ahead of the clear worker in the same MultiAsyncTask.
            if (needLoad && (callList.SyncState != SyncState.Sync))
            {
                multiTask.Add(callList.GetLoadTask(null, null));
            }

            multiTask.Add(new AsyncTask(ClearWorker, null));
            multiTask.Start();

            return multiTask;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return ClearAll(true, completed, userState);
        }

        private bool ClearWorker(AsyncTask task, object userState)
        {
            bool success = false;
            // A synced empty list needs no device work; any other case clears, including a failed
            // or never-loaded list.
            if ((callList.SyncState == SyncState.Sync) && (callList.Count == 0))
            {
                success = true;
            }
            else
            {
                BeginTransaction();

                // The list is emptied locally and a ClearAllCallListTask is queued, then the
                // commit is awaited; OnClearAll sets the final state.
                callList.Clear();
                transaction.AddTask(new ClearAllCallListTask(this, null, null));

                var commitTask = Commit(-1, OnClearAll, null);
                success = task.WaitTaskDone(commitTask);
            }

            return success;
        }

        private void OnClearAll(object sender, SyncCompletedEventArgs e)
        {
            // On success, changes are accepted so the empty list counts as unchanged, the list
            // version is incremented, and the state becomes Sync; any other result sets Failed.
            if (e.Result == SyncResult.Success)
            {
                callList.AcceptChanges();
                ((DataItemListInternal)callList).IncVersion();
                callList.SyncState = SyncState.Sync;
            }
            else
            {
                callList.SyncState = SyncState.Failed;
            }
        }
        #endregion

        #region IMobilePrepareSync 成员

        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            // A database-size check needs no load and returns null; any other purpose starts a
            // backup check task.
            if (purpose == PurposeOfPrepareLoad.DbSize)
            {
                return null;
            }
            else
            {
                IOSBackupCheckLoadTask task = new IOSBackupCheckLoadTask(device, completed, userState);
                task.Start();
                return task;
            }
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Merge:
                case PurposeOfPrepareSave.MergeReadOnly:
                    // Merge purposes only need the current list: a synced list gets an
                    // already-successful dummy task, and otherwise a load is started.
                    if (callList.SyncState == SyncState.Sync)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    else
                    {
                        return callList.Load(completed, userState);
                    }

                case PurposeOfPrepareSave.Overwrite:
                    // Overwrite clears the device call log without loading it first.
                    return ClearAll(false, completed, userState);

                default:
                    // Any other purpose, such as Cancel, throws.
                    throw new System.ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            // Cancel needs no restore check and returns null.
            if (purpose == PurposeOfPrepareSave.Cancel)
            {
                return null;
            }
            else
            {
                IOSRestoreCheckSaveTask task = new IOSRestoreCheckSaveTask(device, completed, userState);
                task.Start();
                return task;
            }
        }

        #endregion

        #region IMobileResLoadWay 成员

        public MobileResLoadWays LoadWays
        {
            // Offers normal and deleted-mode loads, the two ways CallItemList.LoadDB handles.
            get { return MobileResLoadWays.Normal | MobileResLoadWays.DeletedModePC; }
        }

        #endregion

        #region IMobileResDBSize 成员


        private long dbSize;
        /// <summary>
        /// Nothing in this class assigns the value; the internal setter lets other code in the
        /// assembly store it.
        /// </summary>
        public long DBSize
        {
            get { return dbSize; }
            internal set { dbSize = value; }
        }
        #endregion
    }
}
