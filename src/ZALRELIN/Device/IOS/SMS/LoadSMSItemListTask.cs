/*
 * Loads a flat list of SMS messages into an SmsItemList, either every message or only those of the
 * list's thread. OnWork clears the list, makes sure contacts are loaded and runs LoadSMSDBTask for
 * a recent database copy. LoadSms then reads the messages and their attachments under the
 * MobileSMS resource lock. The list is marked Loading when the task is built and ends Loaded or
 * Failed, and base.OnWork runs only on success.
 */
namespace ZALRELIN.Device.IOS.SMS {
    using System.Collections.Generic;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;

    internal sealed class LoadSMSItemListTask : AsyncTask {
        SmsItemList owner;
        SyncLoadKind loadKind;

        public LoadSMSItemListTask(SmsItemList owner, SyncLoadKind loadKind, SyncCompletedHandler completed, object userState)
            : base(completed, userState) {
            this.owner = owner;
            this.loadKind = loadKind;
            // The state is set in the constructor, so the list reads Loading before OnWork starts.
            owner.SyncState = SyncState.Loading;
        }

        protected override bool OnWork(object workUserState) {
            bool isSuccess = false;
            // There are two steps, the contact load and the database load; IncStep moves to the
            // second once contacts succeed.
            this.StepCount = 2;

            owner.ListClear();

            IOSDevice device = owner.Manager.Device;

            AMDevice baseDevice = device.BaseDevice;

            // The manager-wide list has no thread; its messages hang off one of their own (not in
            // Threads), which gives them the manager.
            SmsThread ownerThread = owner.Owner ?? new SmsThread(owner.Manager);
            ContactManager contactMgr = device.ContactManager;
            // If the contact load fails, nothing else is loaded and the list ends Failed.
            isSuccess = contactMgr.EnsureLoadNoBackupMode(this, SyncLoadKind.Normal, 0.9);
            if (isSuccess) {
                this.IncStep();
                LoadSMSDBTask task = new LoadSMSDBTask(ownerThread.Owner, this.loadKind, true, null, null);
                // If the database task fails, isSuccess becomes false and the list is marked Failed.
                isSuccess = ExecuteTask(task);
                if (isSuccess) {
                    string smsDBPath = task.SMSDBPath;
                    string smsRootPath = task.SMSRootPath;

                    isSuccess = LoadSms(baseDevice, contactMgr, ownerThread, smsRootPath, smsDBPath);
                }
            }

            if (isSuccess) {
                owner.SyncState = SyncState.Loaded;
            }
            else {
                owner.SyncState = SyncState.Failed;
            }

            return isSuccess && base.OnWork(workUserState);

        }

        private bool LoadSms(AMDevice baseDevice, ContactManager contactMgr, SmsThread ownerThread, string smsRootPath, string smsDBPath) {
            bool isSuccess = false;
            baseDevice.BeginLockRes(AMDeviceResKey.MobileSMS);
            try {
                using (ISMSDB iosdb = SMSUtils.GetSMSDB(baseDevice, smsDBPath, false)) {
                    if (iosdb.Exists) {
                        IEnumerable<IOSSmsRecord> itemRs;
                        // LoadAllMsg chooses between every message in the database and only the
                        // items of ownerThread.
                        if (owner.LoadAllMsg) {
                            itemRs = iosdb.GetItems();
                        }
                        else {
                            itemRs = iosdb.GetItems(ownerThread);
                        }
                        foreach (IOSSmsRecord itemR2 in itemRs) {
                            SmsItem msgItem = new SmsItem(ownerThread, itemR2);
                            // Each message's attachments are added and committed before the
                            // message joins the list, and its attachment list is then marked
                            // Loaded.
                            foreach (IOSAttachmentRecord attRd in iosdb.GetAttachments(msgItem, smsRootPath, true)) {
                                Attachment attItem = new Attachment(msgItem, attRd);
                                msgItem.Attachments.ListAdd(attItem);
                                attItem.AcceptChanges();
                            }

                            owner.ListAdd(msgItem);
                            msgItem.AcceptChanges();
                            msgItem.Attachments.SyncState = SyncState.Loaded;
                        }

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
