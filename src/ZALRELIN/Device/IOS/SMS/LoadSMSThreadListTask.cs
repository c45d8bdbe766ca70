/*
 * Rebuilds the SMS thread list from a fresh copy of the device database, optionally adding deleted
 * messages recovered on devices whose major OS version is below 12. While holding the SMS
 * manager's Threads.SyncRoot, OnWork clears the list, makes sure contacts are loaded and runs
 * LoadSMSDBTask. LoadSms then builds every thread with its messages and attachments under the
 * MobileSMS resource lock. If the manager has no attachment file list, or an empty one, LoadSms
 * fills it from the loaded attachments. The list ends Loaded or Failed, and base.OnWork runs only
 * on success.
 */
namespace ZALRELIN.Device.IOS.SMS {
    using System.Collections.Generic;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;

    internal sealed class LoadSMSThreadListTask : AsyncTask {
        SmsThreadList owner;
        MobileResLoadWay loadWay;

        public LoadSMSThreadListTask(SmsThreadList owner, MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
            : base(completed, userState) {
            this.owner = owner;
            this.loadWay = loadWay;

            // The state is set both here and in OnWork, so the list reads Loading from creation
            // until the load ends.
            owner.SyncState = SyncState.Loading;
        }

        protected override bool OnWork(object workUserState) {
            bool isSuccess = false;
            owner.SyncState = SyncState.Loading;

            // device lock
            IOSDevice device = (IOSDevice)owner.Owner.Device;
            AMDevice baseDevice = device.BaseDevice;

            // The lock is held for the whole rebuild, so other code locking the same SyncRoot
            // never sees the list half cleared or half filled.
            lock (device.SmsManager.Threads.SyncRoot) {
                // clear
                owner.ListClear();

                // load contact
                isSuccess = device.ContactManager.EnsureLoadNoBackupMode(this, SyncLoadKind.Normal, 0.7);

                if (isSuccess) {
                    // load sms
                    LoadSMSDBTask task = new LoadSMSDBTask(owner.Owner, SyncLoadKind.Reload, true, null, null);
                    // The database task gets all but 0.2 of the remaining weight. LoadSms gets all
                    // but 0.1 of what then remains, and the deleted scan gets the fixed 0.1 held
                    // back.
                    isSuccess = ExecuteTask(task, null, TaskStep.None, RemainWeight - 0.2);
                    if (isSuccess) {
                        string smsDBPath = task.SMSDBPath;
                        string smsRootPath = task.SMSRootPath;
                        double stepWeight = this.RemainWeight;
                        isSuccess = LoadSms(baseDevice, smsRootPath, smsDBPath, stepWeight - 0.1);
                        // The Deleted flag must be set in loadWay, the same test
                        // MobileResLoadWayHelper.IsInclude makes elsewhere.
                        if ((MobileResLoadWay.Deleted & loadWay) == MobileResLoadWay.Deleted
                            && device.DeviceInfo.OSVersionCode.Major < 12) {
                            // Its result is ignored, so a failed recovery does not fail the load.
                            LoadDeletedSms(smsDBPath, 0.1);
                        }
                    }
                }

                if (isSuccess) {
                    owner.SyncState = SyncState.Loaded;
                }
                else {
                    owner.SyncState = SyncState.Failed;
                }
            }

            return isSuccess && base.OnWork(workUserState);
        }

        private bool LoadSms(AMDevice baseDevice, string smsRootPath, string smsDBPath, double weight) {
            bool isSuccess = false;
            baseDevice.BeginLockRes(AMDeviceResKey.MobileSMS);
            try {
                using (ISMSDB iosdb = SMSUtils.GetSMSDB(baseDevice, smsDBPath, false)) {
                    if (iosdb.Exists) {
                        // attachs
                        bool loadAttachs = false;
                        IList<string> attachments = owner.Owner.attachmentFiles;
                        IList<string> hisAttachs;
                        // With no list from the database task, or an empty one, the paths of
                        // attachments loaded here become the manager's list. A non-empty list is
                        // left as it was.
                        if (attachments == null) {
                            loadAttachs = true;
                            hisAttachs = new List<string>();
                        }
                        else {
                            hisAttachs = new List<string>(attachments);
                            loadAttachs = hisAttachs.Count == 0;
                        }

                        int threadCount = iosdb.GetThreadCount();
                        int msgCount = iosdb.GetMsgCount();
                        long attsize = iosdb.GetTotalAttachmentSize();

                        StatItem stateItem = owner.StatItem;
                        stateItem.Count = msgCount;
                        stateItem.Size = attsize;
                        stateItem.IsDirtied = false;
                        // Two reports of 5% each cover the counts and the thread query. A fixed
                        // 0.1 is then subtracted from weight, not 10%.
                        this.OnStepChanged(0.05 * weight);

                        IEnumerable<IOSThreadRecord> itemRs = iosdb.GetThreads();
                        this.OnStepChanged(0.05 * weight);

                        weight -= 0.1;
                        // Each thread reports twice and each message once, giving msgCount +
                        // threadCount*2 steps. For example, 0.6 passed in becomes 0.5; with 8
                        // messages in 1 thread, that is 0.5/10 = 0.05 per step.
                        double eachStepWeight = weight / (msgCount + threadCount * 2);
                        int attCount = 0;
                        foreach (IOSThreadRecord itemR in itemRs) {
                            SmsThread thread = new SmsThread(owner.Owner, itemR);

                            IEnumerable<IOSSmsRecord> itemRs2 = iosdb.GetItems(thread);
                            this.OnStepChanged(eachStepWeight);
                            int chatMsgCount = 0;

                            foreach (IOSSmsRecord itemR2 in itemRs2) {
                                SmsItem msgItem = new SmsItem(thread, itemR2);
                                foreach (IOSAttachmentRecord attRd in iosdb.GetAttachments(msgItem, smsRootPath, true)) {
                                    Attachment attItem = new Attachment(msgItem, attRd);
                                    msgItem.Attachments.ListAdd(attItem);
                                    attItem.AcceptChanges();
                                    if (loadAttachs) {
                                        hisAttachs.Add(attItem.Path);
                                    }
                                }
                                thread.Items.ListAdd(msgItem);
                                msgItem.AcceptChanges();
                                msgItem.Attachments.SyncState = SyncState.Loaded;
                                this.OnStepChanged(eachStepWeight);
                                chatMsgCount += 1;
                            }
                            // A thread record with more than one id has its items sorted by time;
                            // a single-id thread keeps the order returned by GetItems.
                            if (itemR.Ids.Count > 1) {
                                thread.Items.SortByTime();
                            }

                            owner.ListAdd(thread);
                            thread.AcceptChanges();
                            thread.Items.SyncState = SyncState.Loaded;
                            attCount += chatMsgCount;
                            this.OnStepChanged(eachStepWeight);
                        }

                        // The collected list is stored only after every thread has been read.
                        if (loadAttachs) {
                            owner.Owner.attachmentFiles = hisAttachs;
                        }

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

        private bool LoadDeletedSms(string smsDBPath, double weight) {
            return ExecuteTask(new SMSDBRecoveryTask(owner, smsDBPath), weight);
        }
    }
}
