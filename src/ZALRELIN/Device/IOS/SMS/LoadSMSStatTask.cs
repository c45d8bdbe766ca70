/*
 * Fills the SMS message count and total attachment size into the thread list's StatItem without
 * building any threads. OnWork calls Load with SyncLoadKind.Local on the list and makes sure
 * contacts are loaded. It then runs LoadSMSDBTask without attachments, using all but 0.1 of the
 * remaining weight. Finally, LoadSmsCount reads both totals under the MobileSMS resource lock and
 * reports the rest of the weight.
 */
namespace ZALRELIN.Device.IOS.SMS {
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;

    internal sealed class LoadSMSStatTask : AsyncTask {
        SmsThreadList owner;
        SyncLoadKind loadKind;

        public LoadSMSStatTask(SmsThreadList owner, SyncLoadKind loadKind, SyncCompletedHandler completed, object userState)
            : base(completed, userState) {
            this.owner = owner;
            this.loadKind = loadKind;
        }

        protected override bool OnWork(object workUserState) {
            // This runs before the contact and database steps, and its result is not checked.
            owner.Load(SyncLoadKind.Local);

            bool isSucc = false;

            IOSDevice device = owner.Owner.Device;
            AMDevice baseDevice = device.BaseDevice;

            // If the contact load fails, the database task is skipped and the task returns false.
            isSucc = device.ContactManager.EnsureLoadNoBackupMode(this, SyncLoadKind.Normal, 0.9);

            if (isSucc) {
                LoadSMSDBTask task = new LoadSMSDBTask(owner.Owner, loadKind, false, null, null);
                isSucc = ExecuteTask(task, null, TaskStep.None, this.RemainWeight - 0.1);
                if (isSucc) {
                    string smsDBPath = task.SMSDBPath;
                    string smsRootPath = task.SMSRootPath;

                    isSucc = LoadSmsCount(baseDevice, smsRootPath, smsDBPath, this.RemainWeight);
                }
            }
            
            // If the database task fails, isSucc becomes false and the task fails.
            return isSucc;
        }

        private bool LoadSmsCount(AMDevice baseDevice, string smsRootPath, string smsDBPath, double weight) {
            bool isSuccess = false;
            baseDevice.BeginLockRes(AMDeviceResKey.MobileSMS);
            try {
                // If the database file is missing, StatItem keeps its previous values, IsDirtied
                // stays set and the task fails.
                using (ISMSDB iosdb = SMSUtils.GetSMSDB(baseDevice, smsDBPath, false)) {
                    if (iosdb.Exists) {
                        int msgCount = iosdb.GetMsgCount();
                        long attsize = iosdb.GetTotalAttachmentSize();

                        StatItem stateItem = owner.StatItem;
                        stateItem.Count = msgCount;
                        stateItem.Size = attsize;
                        stateItem.IsDirtied = false;

                        // All of the remaining weight is reported at once, since counting is a
                        // single step.
                        this.OnStepChanged(weight);
                        
                        // operation finished
                        isSuccess = true;
                    }
                }
            }
            finally {
                baseDevice.EndLockRes(AMDeviceResKey.MobileSMS);
            }
            return isSuccess;
        }
    }
}
