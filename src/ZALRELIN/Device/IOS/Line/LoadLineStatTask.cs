/*
 * Fills the Line message count into the thread list's StatItem without loading any threads. OnWork
 * first runs LoadLineDBTask with all but 0.1 of its remaining weight to get the database path.
 * Only if that succeeds does LoadLineCount open the database under the LineDB resource lock and
 * report the rest of the weight. OnWork returns true whether or not the count was read.
 */
namespace ZALRELIN.Device.IOS.Line {
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Device.Base;

    internal class LoadLineStatTask : AsyncTask {
        LineThreadList owner;
        bool forceReload;

        public LoadLineStatTask(LineThreadList owner, bool forceReload, SyncCompletedHandler completed, object userstate)
            : base(completed, userstate) {
            this.owner = owner;
            this.forceReload = forceReload;
        }

        protected override bool OnWork(object userstate) {

            LoadLineDBTask task = new LoadLineDBTask(owner.Owner, null, null);
            if (ExecuteTask(task, null, TaskStep.None, this.RemainWeight - 0.1)) {
                LoadLineCount(owner.Owner.Device.BaseDevice, task.DBPath, this.RemainWeight);
            }

            return true;
        }

        private bool LoadLineCount(AMDevice baseDevice, string dbpath, double stepWeight) {
            bool isSuccess = false;

            baseDevice.BeginLockRes(AMDeviceResKey.LineDB);
            try {
                // When the database file does not exist, StatItem keeps its previous values,
                // IsDirtied is not cleared, and no progress is reported.
                using (LineDB db = new LineDB(dbpath, false)) {
                    if (db.Exists) {
                        int msgCount = db.GetMsgCount();

                        StatItem stateItem = owner.StatItem;
                        stateItem.Count = msgCount;
                        stateItem.IsDirtied = false;

                        this.OnStepChanged(stepWeight);

                        // operation finished
                        isSuccess = true;
                    }
                }
            }
            finally {
                baseDevice.EndLockRes(AMDeviceResKey.LineDB);
            }

            return isSuccess;
        }
    }
}
