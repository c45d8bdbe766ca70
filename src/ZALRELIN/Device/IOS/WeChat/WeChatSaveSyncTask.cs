/*
 * Runs a batch of WeChat sync tasks against local copies of the account's databases and restores
 * the changed files to the device. AddTasks must be called before the task runs, because UpdateDB
 * reads the stored collection. OnWork copies the message database aside, opens WeChatMsgDB over
 * three database files, runs each task's Prepare and commits. It then builds backup records with
 * WeChatMbdbBuildTask and runs a restore unless the device is in restore mode. On completion,
 * every stored task gets the completion event before the base handler runs.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Common;
using IDeviceIOS = ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.WeChat
{
    /// <summary>
    /// 同步数据的后台任务。
    /// </summary>
    class WeChatSaveSyncTask : IDeviceIOS.MobileSyncTask
    {
        WeChatManager owner;
        private ICollection<SyncWeChatAsyncTask> saveTasks;
        /// <summary>
        /// Message items keyed by Id. A later item with the same Id replaces the earlier one.
        /// </summary>
        Dictionary<int, WeChatMsgItem> items = new Dictionary<int, WeChatMsgItem>();
        List<IDeviceIOS.RestoreFiles> restorelist;

        public WeChatSaveSyncTask(WeChatManager owner, SyncCompletedHandler completed, object userState)
            : base(owner.Device.BaseDevice, completed, userState)
        {
            this.owner = owner;
            this.restorelist = new List<IDeviceIOS.RestoreFiles>();
        }

        public void AddWeChatItem(WeChatMsgItem item)
        {
            items[item.Id] = item;
        }

        public void AddTasks(ICollection<SyncWeChatAsyncTask> tasks)
        {
            // The collection is kept by reference, so UpdateDB works on whatever it holds when the
            // task runs. If it is never set and the database exists, UpdateDB fails on
            // saveTasks.Count.
            this.saveTasks = tasks;
            foreach (SyncWeChatAsyncTask task in tasks)
            {
                // Only message items are indexed. Threads and attachments in the batch are skipped
                // here but are still prepared.
                if (task.DataItem is WeChatMsgItem)
                {
                    this.AddWeChatItem((WeChatMsgItem)task.DataItem);
                }
            }
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            if (this.saveTasks != null)
            {
                foreach (SyncWeChatAsyncTask task in this.saveTasks)
                {
                    // Every task receives the batch's single completion result, whether or not its
                    // own Prepare succeeded.
                    task.FireCompleted(e);
                }
            }

            base.OnCompleted(e);
        }

        protected override bool OnWork(object workUserState)
        {
            
            // base.OnWork runs only after a successful update and upload, because &&
            // short-circuits.
            return this.UpdateAndUpload(this.owner.Device.BaseDevice) && base.OnWork(workUserState);
        }

        bool UpdateAndUpload(IDeviceIOS.AMDevice baseDevice)
        {
            bool isSuccess = false;

            // The local copies sit under the temp path, then the device UDID, UserDatabases and
            // WeChat.
            string localpath = Path.Combine(Path.Combine(IOSConfig.LocalTempPath, this.owner.Device.BaseDevice.UDID, "UserDatabases"), "WeChat");
            string AccDir = owner.AccountDir;


            string dbmsgPath = Path.Combine(localpath, "AppDomain-com.tencent.xin");
            string dbmsgfileid = string.Format("Documents/{0}/DB/MM.sqlite", AccDir);
            // Each database's backup name is derived from the app domain plus its path under the
            // account's Documents folder, and is then joined to the domain folder.
            string backupmsgfileId = IDeviceIOS.BackupService.GetBackupFileId("AppDomain-com.tencent.xin", dbmsgfileid);
            string msgdbfile = Path.Combine(dbmsgPath, backupmsgfileId);

            string dbchatfileid = string.Format("Documents/{0}/DB/WCDB_Contact.sqlite", AccDir);
            string backupchatfileId = IDeviceIOS.BackupService.GetBackupFileId("AppDomain-com.tencent.xin", dbchatfileid);
            string chatdbfile = Path.Combine(dbmsgPath, backupchatfileId);


            string dbcontactfileid = string.Format("Documents/{0}/session/session.db", AccDir);
            string backupcontactfileId = IDeviceIOS.BackupService.GetBackupFileId("AppDomain-com.tencent.xin", dbcontactfileid);
            string contactdbfile = Path.Combine(dbmsgPath, backupcontactfileId);

            using (FileBackupHelper fbh = new FileBackupHelper(msgdbfile))
            {
                // Only the message database is copied aside. The other two files have no copy to
                // fall back on.
                bool isBackuped = fbh.Backup();
                try
                {
                    isSuccess = this.UpdateDB(baseDevice, msgdbfile, contactdbfile, chatdbfile, AccDir);

                }
                finally
                {
                    // If the copy could not be made, the file is neither deleted nor restored, and
                    // the thread list keeps its state even after a failure.
                    if (isBackuped)
                    {
                        if (isSuccess)
                        {
                            fbh.Delete();
                        }
                        else
                        {
                            this.owner.Threads.SyncState = SyncState.Empty;
                            // On failure the thread list is marked Empty and the original message
                            // database is put back.
                            fbh.Restore();
                        }
                    }
                }
            }
            return isSuccess;
        }

        bool UpdateDB(IDeviceIOS.AMDevice baseDevice,string dbmsgPath,string dbchatPath,string dbcontactpath, string accountdir)
        {
            bool isSuccess = false;
            using (WeChatMsgDB db = new WeChatMsgDB(dbmsgPath, dbchatPath,dbcontactpath,accountdir, true))
            {
                if (db.Exists)
                {
                    this.StepCount = this.saveTasks.Count + 1;

                    foreach (SyncWeChatAsyncTask task in this.saveTasks)
                    {
                        if (this.IsCancelled)
                        {
                            break;
                        }

                        bool isTmpSucceed = task.Prepare(db);
                        // The batch succeeds when at least one task succeeds. For example, results
                        // false, true, false give true.
                        isSuccess |= isTmpSucceed;

                        this.IncStep();
                    }
                }
                else
                {
                    isSuccess = false;
                }
                // Commit runs even when the database was missing or the loop was cancelled.
                db.Commit();

                if (isSuccess)
                {
                    // The upload runs inside the using block, while the database object is still
                    // open.
                    isSuccess = this.UploadFilesByBackup(baseDevice);
                }
            }
            return isSuccess;
        }
        
        bool UploadFilesByBackup(IDeviceIOS.AMDevice baseDevice)
        {
            bool isSuccess = false;

            IOSDevice device = owner.Device;
            // The local root is the device's temp folder, which contains the UserDatabases folder
            // holding the edited files.
            string workWeChatDir = Path.Combine(IOSConfig.LocalTempPath, baseDevice.UDID);
            MutableDirectoryInfo remoteDirRoot = new MutableDirectoryInfo(Path.Combine(
                    Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, baseDevice.UDID));

            MutableDirectoryInfo localDirRoot = new MutableDirectoryInfo(workWeChatDir);
            IDeviceIOS.WeChatMbdbBuildTask mbdbBuilder = new IDeviceIOS.WeChatMbdbBuildTask(device, localDirRoot, remoteDirRoot, restorelist, null, null);
            if (ExecuteTask(mbdbBuilder))
            {
                // In restore mode, building the records is enough. Otherwise the restore manager's
                // task is run over the same two folders, and its result decides success.
                if (device.IsRestoreMode)
                {
                    isSuccess = true;
                }
                else
                {
                    isSuccess = ExecuteTask(device.RestoreManager.GetRestoreTask(remoteDirRoot, localDirRoot, null, null));
                }
            }

            return isSuccess;
        }
    }
}
