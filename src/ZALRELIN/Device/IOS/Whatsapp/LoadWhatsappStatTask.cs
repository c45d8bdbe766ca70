/*
 * Fills the WhatsApp thread list's StatItem with the message count and total attachment size. It
 * first makes sure contacts are loaded through ContactManager.EnsureLoadNoBackupMode. Next it runs
 * LoadWhatsappDBTask without attachments to get the message database path. Finally it opens that
 * database under the device's USER_RES lock and reads both totals into the stat item.
 */
using System;
using System.Data.SQLite;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Whatsapp {
    sealed class LoadWhatsappStatTask : AsyncTask {
        WhatsappThreadList owner;
        bool forceReload;

        public LoadWhatsappStatTask(WhatsappThreadList owner, bool forceReload, SyncCompletedHandler completed, object userState) : base(completed, userState) {
            this.owner = owner;            
            this.forceReload = forceReload;
        }

        protected override bool OnWork(object workUserState) {
            bool ret = false;
            IOSDevice devClient = owner.Owner.Device;
            AMDevice amDev = devClient.BaseDevice;

            ret = devClient.ContactManager.EnsureLoadNoBackupMode(this, SyncLoadKind.StatAll, 0.9);
            if (ret) {
                LoadWhatsappDBTask innerTask = new LoadWhatsappDBTask(owner.Owner, false, null, null);
                // The fetch receives the remaining weight minus 0.1, which leaves that last share
                // for the counting step.
                if (base.ExecuteTask(innerTask, null, TaskStep.Working, RemainWeight - 0.1)) {
                    string dbPath = innerTask.DBPath;
                    // Counting gets whatever weight remains after the fetch, and its result
                    // becomes the task's result.
                    ret = LoadWhatsappCount(amDev, dbPath, RemainWeight);
                }
            }
            return ret;
        }

        bool LoadWhatsappCount(AMDevice baseDevice, string dbPath, double weight) {
            bool ret = false;
            // The lock is released in finally, so it is freed even if opening or reading the
            // database throws.
            baseDevice.BeginLockRes(AMDeviceResKey.USER_RES);
            try {
                using (WhatsappMsgDB messageDB = new WhatsappMsgDB(dbPath, String.Empty, baseDevice.Info.ProductVersion, false)) {
                    // If the database is missing, the stat item is left untouched and false is
                    // returned.
                    if (messageDB.Exists) {
                        int count = messageDB.GetMsgCount();
                        long size = messageDB.GetTotalAttachmentSize();

                        StatItem item = owner.StatItem;
                        item.Count = count;
                        item.Size = size;
                        // Marked not dirty once fresh count and size values have been written.
                        item.IsDirtied = false;
                        OnStepChanged(weight);
                        ret = true;
                    }
                }
            } finally {
                baseDevice.EndLockRes(AMDeviceResKey.USER_RES);
            }
            return ret;
        }
    }
}
