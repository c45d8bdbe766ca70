/*
 * Refreshes only the Viber message count on a thread list's StatItem, without loading any threads.
 * OnWork fetches the database with LoadViberDBTask and, if that succeeds, stores GetMsgCount in
 * the StatItem. OnWork returns true in every case, so a failed fetch or a missing database leaves
 * the old count in place without reporting failure.
 */
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Viber
{
    class LoadViberStatTask : AsyncTask
    {
        ViberThreadList owner;
        bool forceReload;

        public LoadViberStatTask(ViberThreadList owner, bool forceReload, SyncCompletedHandler completed, object userstate)
            : base(completed, userstate)
        {
            this.owner = owner;
            this.forceReload = forceReload;
        }

        protected override bool OnWork(object userstate)
        {
            LoadViberDBTask getDb = new LoadViberDBTask(owner.Owner, null, null);

            if (ExecuteTask(getDb, null, TaskStep.Undefined, RemainWeight - 0.1))
            {
                LoadViberCount(owner.Owner.Device.BaseDevice, getDb.DBPath, RemainWeight);
            }

            return true;
        }

        /// <summary>
        /// Runs under the device's Viber resource lock, which finally releases. Clearing IsDirtied
        /// marks the stored count as current, and the whole remaining weight is reported in a
        /// single step.
        /// </summary>
        private bool LoadViberCount(AMDevice baseDevice, string dbpath, double stepWeight)
        {
            bool success = false;

            baseDevice.BeginLockRes(AMDeviceResKey.Viber);

            try
            {
                using (var db = new ViberDB(owner.Owner.Device.BackupInfo, dbpath, string.Empty, false))
                {

                    if (db.Exists)
                    {
                        int msgCount = db.GetMsgCount();

                        StatItem statItem = owner.StatItem;

                        statItem.Count = msgCount;
                        statItem.IsDirtied = false;

                        OnStepChanged(stepWeight); //1

                        success = true;
                    }
                }
            }
            finally
            {
                baseDevice.EndLockRes(AMDeviceResKey.Viber);
            }

            return success;
        }
    }
}
