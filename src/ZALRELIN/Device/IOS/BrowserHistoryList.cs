/*
 * Holds the device's browser-history entries, loads them in full from the device database, and
 * saves changed entries through the manager's transaction. Load runs OnLoadWorker on an async
 * task. The worker clears the list under SyncRoot, runs BrowserHistoryLoadDBTask as a full load,
 * accepts the result as unchanged, and sets syncState to Synchronized or Error. OnAddItem tracks
 * the highest id seen in maxId, so Add can hand out the next one. Save collects GetChanges into
 * one MultiAsyncTask of per-item save tasks and queues it on the manager.
 */
using System;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS {
    class BrowserHistoryList : DataItemList<BrowserHistory, IBrowserHistory>, IBrowserHistoryList {
        private BrowserHistoryManager owner;
        private SyncState syncState = SyncState.None;
        /// <summary>
        /// Highest id among the items added so far. Reset and ListClear do not lower it, so ids
        /// given out after a reload keep growing.
        /// </summary>
        private int maxId;

        internal BrowserHistoryList(BrowserHistoryManager owner) {
            this.owner = owner;
        }

        internal void Reset() {
            syncState = SyncState.None;
            ListClear();
        }

        protected override void OnAddItem(BrowserHistory item) {
            base.OnAddItem(item);
            // Example: adding items with ids 3, 7 and 5 leaves maxId at 7.
            if (item.Id > maxId) {
                maxId = item.Id;
            }
        }

        public IBrowserHistory Add(string title, string url, DateTime visitTime) {
            BrowserHistory history = new BrowserHistory(owner, title, url, visitTime);
            // The item is added before its id is set, so OnAddItem sees the unset id. The
            // pre-increment then assigns the next id: with maxId at 7, the item gets 8 and maxId
            // becomes 8.
            Add(history);
            history.Id = ++maxId;
            return history;
        }

        public IBrowserHistory Find(int id) {
            // Linear scan. It returns the first item with a matching id, or null if none matches.
            foreach (BrowserHistory item in this) {
                if (item.Id == id) {
                    return item;
                }
            }
            return null;
        }

        #region IMobileDataItemSync Members

        public IAsyncTask Load(SyncCompletedHandler completed, object userState) {
            return Load(MobileResLoadWay.None, completed, userState);
        }

        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState) {
            AsyncTask task = GetLoadTask(loadWay, completed, userState);
            task.Start();
            return task;
        }

        public AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState) {
            return GetLoadTask(MobileResLoadWay.None, completed, userState);
        }

        public AsyncTask GetLoadTask(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState) {
            // The load way is passed to OnLoadWorker as its typed argument. The task is created
            // but not started here; Load starts it.
            return AsyncTask.NewTask<MobileResLoadWay>(String.Empty, OnLoadWorker, loadWay, completed, userState);
        }

        bool OnLoadWorker(AsyncTask task, MobileResLoadWay loadWay) {
            // Set to Working before the lock is taken, so the state changes even while another
            // load still holds SyncRoot.
            syncState = SyncState.Working;
            lock (SyncRoot) {
                // Clearing and refilling both happen under SyncRoot, so the reload is one locked
                // step.
                ListClear();
                BrowserHistoryLoadDBTask innerTask = new BrowserHistoryLoadDBTask(owner, SyncLoadKind.Full, loadWay, null, null);
                // The inner database task receives all of the outer task's remaining progress
                // weight.
                bool ret = task.ExecuteTask(innerTask, null, TaskStep.Working, task.RemainWeight);

                // This runs on failure as well as on success, so a later GetChanges does not treat
                // the loaded rows as pending changes.
                AcceptChanges();
                if (ret) {
                    // The version is raised only on success. SyncVersion then shows that a fresh
                    // full load has completed.
                    IncVersion();
                    syncState = SyncState.Synchronized;
                } else {
                    syncState = SyncState.Error;
                }
                return ret;
            }
        }

        #endregion

        #region IMobileDataItemSync Members

        public IAsyncTask Save(SyncCompletedHandler completed, object userState) {
            return Save(completed, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState) {
            AsyncTask task = GetSaveTask(completed, itemCallback, userState);
            owner.AddTaskDelayCommit(task);
            return task;
        }

        public AsyncTask GetSaveTask(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState) {
            // If there are no changes, the MultiAsyncTask has no subtasks.
            MultiAsyncTask task = new MultiAsyncTask(completed, userState);
            foreach (BrowserHistory info in GetChanges()) {
                task.Add(new BrowserHistorySaveTask(info, itemCallback, userState));
            }

            return task;
        }
        
        #endregion

        #region IMobileDataItemSync Members

        public MobileSyncMethods SupportSyncMethods {
            get { return MobileSyncMethods.OldSchool_Touch57_FullLoad | MobileSyncMethods.Fast_Touch58_FullLoad | MobileSyncMethods.Fast_Touch75; }
        }

        public SyncState SyncState {
            get { return syncState; }
            // The internal setter lets BrowserHistoryManager set Dirty, Synchronized or Error from
            // MarkDirted and OnClear.
            internal set { syncState = value; }
        }

        #endregion

        #region IMobileSyncObject Members

        public MobileSyncSupports SyncSupports {
            get { return MobileSyncSupports.Real | MobileSyncSupports.Read; }
        }

        #endregion

    }
}
