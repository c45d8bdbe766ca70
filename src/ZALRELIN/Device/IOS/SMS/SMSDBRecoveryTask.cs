/*
 * Scans the folder holding the SMS database for deleted messages and adds them to an already
 * loaded SmsThreadList. OnWork holds the MobileSMS resource lock for the scan and passes each
 * result to OnMessageCallback. The callback files a deleted message under the thread whose Id
 * equals its GroupId, creating that thread from the message if none exists. Scan errors are
 * logged, and the task still returns true.
 */
namespace ZALRELIN.Device.IOS.SMS {
    using System;
    using System.IO;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Device.Recovery;
    using ZALRELIN.Common;

    internal sealed class SMSDBRecoveryTask : AsyncTask {
        SmsThreadList owner;
        string smsDBPath;

        public SMSDBRecoveryTask(SmsThreadList owner, string smsDBPath) {
            this.owner = owner;
            this.smsDBPath = smsDBPath;
        }

        protected override bool OnWork(object workUserState) {
            AMDevice baseDevice = owner.Owner.Device.BaseDevice;
            baseDevice.BeginLockRes(AMDeviceResKey.MobileSMS);
            try {
                // The scan covers the directory that contains the database file, not just the file
                // itself.
                IOSDBRecover.Scan<DRMessage>(Path.GetDirectoryName(smsDBPath), new IOSDBRecover.ScanItemCallBack<DRMessage>(this.OnMessageCallback), IOSDBRecover.ScanType.OnlyDeleted, IOSDBRecover.ScanDBType.SMS);
            }
            catch (Exception ex) {
                Loger.Error("Load deleted msg error:", ex);
            }
            finally {
                baseDevice.EndLockRes(AMDeviceResKey.MobileSMS);
            }
            return true;
        }

        private bool Find(DRMessage message, out SmsThread exitThread) {
            exitThread = null;
            foreach (SmsThread thread in owner) {
                // The thread with a matching GroupId is reported through exitThread. True comes
                // back only if that thread already holds an item with the message's RowId.
                if (thread.Id == message.GroupId) {
                    exitThread = thread;
                    foreach (ISmsItem item in thread.Items) {
                        if (item.Id == message.RowId) {
                            return true;
                        }
                    }
                    break;
                }
            }
            return false;
        }

        private void OnMessageCallback(DRMessage message, int percent) {
            SmsThread thread = null;

            // Only deleted messages are added; any other result just advances progress.
            if (message != null && message.Deleted) {
                Find(message, out thread);

                if (thread == null) {
                    IOSThreadRecord threadRecord = new IOSThreadRecord();
                    message.Fill(threadRecord);
                    // A thread missing from the list is built from the message's own fields and
                    // committed before the message is added to it.
                    thread = new SmsThread(owner.Owner, threadRecord);
                    owner.ListAdd(thread);
                    thread.AcceptChanges();
                }

                IOSSmsRecord smsR = new IOSSmsRecord();
                message.Fill(smsR);
                SmsItem smsItem = new SmsItem(thread, smsR);
                thread.Items.ListAdd(smsItem);
                // Marks the thread's items Loaded once the recovered message is in them.
                thread.Items.SyncState = SyncState.Loaded;
                smsItem.AcceptChanges();
            }

            // Progress is reported for every callback, including null messages.
            base.OnProgress(percent);
        }
    }
}
