/*
 * Runs the browser history load as up to three weighted subtasks. Download takes 95% of the
 * progress and parsing 5%. When the load way includes Recovery, a deleted-item scan takes whatever
 * weight remains.
 */
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    class BrowserHistoryLoadDBTask : AsyncTask
    {
        BrowserHistoryManager owner;
        SyncLoadKind loadKind;
        MobileResLoadWay loadWay;

        public BrowserHistoryLoadDBTask(BrowserHistoryManager owner, SyncLoadKind loadKind, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadKind = loadKind;
            this.loadWay = loadWay;
        }
        protected override bool OnWork(object workUserState)
        {
            BrowserHistoryDownloadDBTask downloadTask = new BrowserHistoryDownloadDBTask(owner, this.loadKind, this.ParentTaskStartTime, null, null);
            bool result = ExecuteTask(downloadTask, 0.95d);
            IncStep();
            // Parsing runs only after a successful download.
            if (result)
            {
                result = ExecuteTask(new BrowserHistoryDBParseTask(owner, downloadTask.BrowserHistoryDBPath), 0.05d);
            }
            // Recovery runs even when download or parsing failed, and its result does not change
            // the returned value.
            if ((loadWay & MobileResLoadWay.Recovery) == MobileResLoadWay.Recovery)
            {
                ExecuteTask(new BrowserHistoryDBRecoveryTask(owner, downloadTask.BrowserHistoryDBPath), RemainWeight);
            }
            return result && base.OnWork(workUserState);
        }
    }
}
