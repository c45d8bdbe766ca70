/*
 * Wraps one browser-history record for an iOS device and sends its saves through the owning
 * BrowserHistoryManager. A new entry is built from a title, URL and visit time, with a visit count
 * of one. A loaded entry wraps an existing record. Save builds a BrowserHistorySaveTask and hands
 * it to the manager's transaction instead of starting it.
 */
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;
using System;
using System.Drawing;

namespace ZALRELIN.Device.IOS {
    class BrowserHistory : BaseBrowserHistory<BaseBrowserHistoryRecord>, IBrowserHistory, IRWIntIdKeyDataItem {
        BrowserHistoryManager owner;

        public BrowserHistory(BrowserHistoryManager owner, string title, string url, DateTime visitTime) {
            this.owner = owner;
            Record.title = title;
            Record.url = url;
            Record.visittime = visitTime;
            // A new entry counts as visited once. Its id is assigned afterwards, by
            // BrowserHistoryList.Add.
            Record.visitcount = 1;
        }

        internal BrowserHistory(BrowserHistoryManager owner, BaseBrowserHistoryRecord record) : base(record) {
            this.owner = owner;
        }

        #region Mobile Operations

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState) {
            AsyncTask task = GetSaveTask(completed, userState);

            // The task is queued on the manager's transaction rather than started here. The caller
            // gets the same task back so it can follow it.
            owner.AddTaskDelayCommit(task);
            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState) {
            return new BrowserHistorySaveTask(this, completed, userState);
        }

        #endregion

        #region IMobileThumbnailMedia

        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState) {
            return null;
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState) {
            return null;
        }

        #endregion

        #region IIntIdKeyItem
        /// <summary>
        /// This gives write access to Id to code that holds the item as IRWIntIdKeyDataItem. It
        /// forwards to the inherited Id.
        /// </summary>
        int IRWIntIdKeyDataItem.Id {
            set { Id = value; }
        }
        #endregion
    }
}
