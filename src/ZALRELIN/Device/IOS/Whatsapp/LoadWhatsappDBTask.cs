/*
 * Fetches local copies of WhatsApp's databases from the device so they can be read. While holding
 * the thread list's SyncRoot, it gets the backup root and two database paths from BackupInfo. It
 * then runs GetUserDatabasesTask into a per-device temp folder and stores the attachment file list
 * that task reports on the owning manager. Finally it checks that the message database file exists
 * locally. Callers such as LoadWhatsappStatTask read DBPath, RootPath and ContactDBPath after the
 * task succeeds.
 */
using System;
using System.IO;
using System.Data.SQLite;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Whatsapp {
    sealed class LoadWhatsappDBTask : AsyncTask {
        WhatsappManager owner;

        string rootPath;

        string dbPath;

        string contactDBPath;

        bool includeAttachments;

        public LoadWhatsappDBTask(WhatsappManager owner, bool includeAttachments, SyncCompletedHandler completed, object userState) : base(completed, userState) {
            this.owner = owner;
            this.includeAttachments = includeAttachments;
        }

        protected override bool OnWork(object workUserState) {
            bool ret = false;
            // This work is serialized with other code that locks the thread list's SyncRoot.
            lock (owner.Threads.SyncRoot) {
                // One step, and all of its weight (1) goes to the inner fetch task below.
                StepCount = 1;
                IOSDevice device = owner.Device;
                AMDevice amDev = device.BaseDevice;
                rootPath = device.BackupInfo.FullName;
                // Both paths are looked up by fixed backup file keys. WhatsappBackupHandler
                // requests the same two keys.
                dbPath = device.BackupInfo.GetBackupFilePath("7c7fba66680ef796b916b067077cc246adacf01d");
                contactDBPath = device.BackupInfo.GetBackupFilePath("b8548dc30aa1030df0ce18ef08b882cf7ab5212f");

                int retryTimes = 0;

                #region 获取数据库文件缓存
                FileInfo dbInfo = new FileInfo(dbPath);
                if (retryTimes == 0) {
                    string tempDir = PathUtils.Combine(IOSConfig.LocalTempPath, amDev.UDID);
                    GetUserDatabasesTask innerTask = new GetUserDatabasesTask(owner.Device, AMDeviceResKey.USER_RES, tempDir, null, null);
                    ret = base.ExecuteTask(innerTask, null, TaskStep.Working, 1);
                    // The attachment files reported by the fetch are stored on the manager.
                    owner.attachmentFiles = innerTask.AttachmentFiles;
                    // dbInfo was created before the fetch could write the file, so Refresh is
                    // needed to re-read its existence and length.
                    dbInfo.Refresh();
                }
                // The fetch result counts only if the file exists and is at least 1024 bytes. A
                // missing or smaller file fails the task even when the fetch succeeded.
                ret &= dbInfo.Exists && dbInfo.Length >= 1024;
                #endregion

            }
            return ret;
        }

        private void ClearFolder(string tempDir) {
            try {
                System.IO.DirectoryInfo folderInfo = new DirectoryInfo(tempDir);
                if (folderInfo.Exists) {
                    folderInfo.Delete(true);
                }
            } catch (Exception) {
            }
        }
        public string DBPath {
            get { return dbPath; }
        }

        public string RootPath {
            get { return rootPath; }
        }

        public string ContactDBPath {
            get { return contactDBPath; }
        }
    }
}
