/*
 * Makes sure a recent local copy of the device's SMS database exists and exposes its paths to the
 * SMS loading tasks. Under the SMS manager's Threads.SyncRoot, it resolves the paths and reuses
 * the copy if it is non-empty and recent. Otherwise it runs GetUserDatabasesTask to copy the
 * databases again and stores that task's attachment file list on the manager. Callers read
 * SMSDBPath and SMSRootPath after the task has run.
 */
namespace ZALRELIN.Device.IOS.SMS {
    using System;
    using System.IO;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;
    using ZALRELIN.Common;

    internal sealed class LoadSMSDBTask : AsyncTask {
        SMSManager owner;

        string smsRootPath;
        string smsdbPath;
        SyncLoadKind loadKind;
        bool includeAttachments;

        public LoadSMSDBTask(SMSManager owner, SyncLoadKind loadKind, bool includeAttachments, SyncCompletedHandler completed, object userState)
            : base(completed, userState) {
            this.owner = owner;
            this.loadKind = loadKind;
            this.includeAttachments = includeAttachments;
        }

        protected override bool OnWork(object workUserState) {
            bool isSuccess = false;
            lock (owner.Threads.SyncRoot) {
                this.StepCount = 1;
                // 设备标识
                AMDevice baseDevice = owner.Device.BaseDevice;
                string domain = "UserDatabases";

                // 初始化短信文件夹的位置
                string smsrootPath;
                SMSUtils.InitSmsPath(baseDevice, domain, out smsrootPath, out smsRootPath, out smsdbPath);
                // whether need to make a new backup
                bool needMakeBackup;
                FileInfo smsdb = new FileInfo(smsdbPath);
                if (smsdb.Exists && smsdb.Length > 0) {
                    // A copy counts as recent unless it was written more than 10 seconds before
                    // the parent task started. With a parent start time T, a file written at T−5s
                    // is reused, and one written at T−15s is copied again.
                    needMakeBackup = smsdb.LastWriteTime < this.ParentTaskStartTime - TimeSpan.FromSeconds(10);
                }
                else {
                    needMakeBackup = true;
                }
                // Reusing the existing copy counts as success.
                isSuccess = !needMakeBackup;

                // 如果需要，重新存储短信
                if (needMakeBackup) {
                    string dbpath = PathUtils.Combine(IOSConfig.LocalTempPath, baseDevice.UDID);
                    GetUserDatabasesTask dataBaseTask = new GetUserDatabasesTask(owner.Device, AMDeviceResKey.MobileSMS, dbpath, null, null);
                    isSuccess = ExecuteTask(dataBaseTask, null, TaskStep.None, 1d);

                    // The manager's attachment list is replaced only when a new copy was made.
                    owner.attachmentFiles = dataBaseTask.AttachmentFiles;
                    // Refresh updates the cached FileInfo, so the checks below see the newly
                    // copied file.
                    smsdb.Refresh();
                }

                if (isSuccess && smsdb.Exists) {
                    owner.DBSize = smsdb.Length;
                }

                // & binds tighter than &&, so this reads (isSuccess & Exists) && Length >= 100.
                // Length is read only when the file exists, and a file under 100 bytes fails.
                isSuccess = isSuccess & smsdb.Exists && smsdb.Length >= 100;
            }
            return isSuccess;
        }

        public string SMSDBPath {
            get { return smsdbPath; }
        }

        public string SMSRootPath {
            get { return smsRootPath; }
        }
    }
}
