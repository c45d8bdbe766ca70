/*
 * Coordinates browser history on one iOS device. It owns the BrowserHistoryList and a Transaction
 * that batches save tasks. Items and lists queue their save tasks here with AddTaskDelayCommit.
 * When the transaction commits, OnCommiting collects the pending SyncBrowserHistoryAsyncTask
 * entries and runs one SaveBrowserHistoryTask over them. ClearAll can load first, then clears the
 * list and commits a ClearAllBrowserHistoryTask; OnClear sets the list's sync state from the
 * result. PrepareSave, CheckLoad and CheckSave decide what must run before an export, read/write
 * or import, based on the device's file-relay and back-door flags.
 */
using System;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS {
    #region BrowserHistoryManager
    class BrowserHistoryManager : IBrowserHistoryManager {
        IOSDevice device;
        BrowserHistoryList histories;
        Transaction transaction;

        public BrowserHistoryManager(IOSDevice device) {
            this.device = device;
            histories = new BrowserHistoryList(this);
            transaction = new Transaction();
            // Subscribed once, here. Every commit of this transaction passes through OnCommiting.
            transaction.Commiting += new AsyncTaskWorkCallback(OnCommiting);
        }

        public void MarkDirted() {
            // Only the state changes; no data is reloaded. A later PrepareSave for ReadWrite will
            // see the list is not Synchronized and call Load.
            histories.SyncState = SyncState.Dirty;
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState) {
            return histories.Load(completed, userState);
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState) {
            return ClearAll(true, completed, userState);
        }

        public IAsyncTask ClearAll(bool needLoad, SyncCompletedHandler completed, object userState) {
            // OnClear is combined with the caller's handler, and delegate combination invokes
            // OnClear first, then completed. If completed is null, only OnClear runs.
            MultiAsyncTask task = new MultiAsyncTask(OnClear + completed, userState);
            // A load is added only when needLoad is true and the list is not already Synchronized.
            // With needLoad false, as for an import, the list is cleared without being read first.
            if (needLoad && histories.SyncState != SyncState.Synchronized) {
                task.Add(histories.GetLoadTask(null, null));
            }
            task.Add(new AsyncTask(ClearWorker, null));
            task.Start();
            return task;
        }

        private bool ClearWorker(AsyncTask task, object userState) {
            bool ret;
            // A synchronized list that is already empty has nothing to remove, so no transaction
            // is started and the worker succeeds at once.
            if (histories.SyncState == SyncState.Synchronized && histories.Count == 0) {
                ret = true;
            } else {
                BeginTransaction();
                histories.Clear();
                transaction.AddTask(new ClearAllBrowserHistoryTask(this, null, null));
                // Commits with batch count -1 and OnClear as the callback. The worker waits for
                // the commit and returns its outcome.
                ret = task.WaitTaskDone(Commit(-1, OnClear, null));
            }

            return ret;
        }

        private void OnClear(object sender, SyncCompletedEventArgs e) {
            // Only an Ok result accepts the cleared list as the new baseline and raises its
            // version. Any other result sets Error, so the next PrepareSave for ReadWrite reloads
            // the list.
            if (e.Result == SyncResult.Ok) {
                histories.AcceptChanges();
                histories.IncVersion();
                histories.SyncState = SyncState.Synchronized;
            } else {
                histories.SyncState = SyncState.Error;
            }
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState) {
            // Export needs no preparation, ReadWrite needs a synchronized list, and Import starts
            // by clearing the device list. Any other purpose, such as Clear, throws.
            switch (purpose) {
                case PurposeOfPrepareSave.Export:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.ReadWrite:
                    if (this.SyncState == SyncState.Synchronized) {
                        return new DummyAsyncTask(true, completed, userState);
                    } 
                    return Load(completed, userState);
                case PurposeOfPrepareSave.Import:
                    // needLoad is false because an import replaces everything, so the current
                    // entries are not read first.
                    return ClearAll(false, completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState) {
            // Example: a read/write load on a device without file relay starts a backup check
            // task. An export, or any load on a device with file relay, returns null and starts
            // nothing.
            if (purpose != PurposeOfPrepareLoad.Export && !device.BaseDevice.Info.SupportFileRelay) {
                IOSBackupCheckLoadTask task = new IOSBackupCheckLoadTask(device, completed, userState);
                task.Start();
                return task;
            } else {
                return null;
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState) {
            if (purpose != PurposeOfPrepareSave.Clear) {
                // Read/write access is needed only when the device lacks file relay and the save
                // is not an import.
                bool isReadWrite = !device.BaseDevice.Info.SupportFileRelay && purpose != PurposeOfPrepareSave.Import;

                // Without the back door, a restore check runs and is told whether read/write is
                // needed. With the back door, only a read/write save starts the backup check;
                // otherwise null is returned.
                if (!device.BaseDevice.Info.HasAtcBackDoor) {
                    IOSRestoreCheckSaveTask task = new IOSRestoreCheckSaveTask(device, isReadWrite, completed, userState);
                    task.Start();
                    return task;
                } else if (isReadWrite) {
                    IOSBackupCheckLoadTask task = new IOSBackupCheckLoadTask(device, completed, userState);
                    task.Start();
                    return task;
                }
            }
            return null;
        }

        public MobileSyncMethods SupportSyncMethods {
            get { return MobileSyncMethods.OldSchool_Touch57_FullLoad | MobileSyncMethods.Fast_Touch58_FullLoad | MobileSyncMethods.Fast_Touch75; }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState) {
            return histories.Save(completed, userState);
        }

        public BrowserHistoryList Histories {
            get { return histories; }
        }

        IBrowserHistoryList IBrowserHistoryManager.Histories {
            get { return histories; }
        }

        public IOSDevice Device {
            get { return device; }
        }


        #region IMobileTransaction Members

        /// <summary>
        /// The manager's state is the list's state, so MarkDirted, loads and clears all show up
        /// here.
        /// </summary>
        public SyncState SyncState {
            get { return histories.SyncState; }
        }


        public int SyncVersion {
            get { return histories.SyncVersion; }
        }

        public MobileSyncSupports SyncSupports {
            get { return MobileSyncSupports.Real | MobileSyncSupports.Read; }
        }

        #endregion

        #region IMobileTransaction Members

        public bool BeginTransaction() {
            transaction.Begin();
            return true;
        }

        public void Rollback() {
            transaction.Rollback();
        }

        public IAsyncTask Commit() {
            // Uses the same -1 batch count that BatchCount reports.
            return Commit(-1, null, null);
        }

        public IAsyncTask Commit(int batchCount, SyncCompletedHandler callback, object userState) {
            return transaction.Commit(batchCount, callback, userState);
        }

        internal void AddTask(AsyncTask task) {
            transaction.AddTask(task);
        }

        internal void AddTaskDelayCommit(AsyncTask task) {
            transaction.AddTaskDelayCommit(task);
        }

        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState) {
            return transaction.WaitCommit(callback, userState);
        }

        private Boolean OnCommiting(AsyncTask task, object userState) {
            // A commit with no pending tasks succeeds without running SaveBrowserHistoryTask.
            if (transaction.CommitingTaskCount > 0) {
                return DoCommit(task, null);
            }
            return true;
        }

        private bool DoCommit(AsyncTask task, object userState) {
            // Only pending tasks of type SyncBrowserHistoryAsyncTask go to the single save task.
            // The save task's result becomes the commit's result.
            var syncTasks = transaction.GetCommitingTasks<SyncBrowserHistoryAsyncTask>();
            SaveBrowserHistoryTask saveTask = new SaveBrowserHistoryTask(this, syncTasks, null, null);
            return task.ExecuteTask(saveTask);
        }

        public bool InTransaction { get { return transaction.InTransaction; } }
        public int BatchCount { get { return -1; } }
        #endregion

        #region IMobileResLoadWay Members

        public MobileResLoadWays LoadWays {
            get { return MobileResLoadWays.FromBackupFile | MobileResLoadWays.Dynamic; }
        }

        #endregion
    }
    #endregion
}
