/*
 * Applies queued blocked-list changes to the local copy of the database and pushes that copy back
 * to the device by a backup restore. UpdateAndUpload first backs up the file. UpdateDB then opens
 * BlockedListDB, calls Prepare on each task in order and commits. UploadFilesByBackup builds the
 * restore records with BlockedListMbdbBuildTask and, unless the device is already in restore mode,
 * runs the restore task. When any step fails after a backup was taken, the file is put back and
 * the list's SyncState becomes Failed; on success the backup copy is deleted.
 */
namespace ZALRELIN.Device.IOS.BlockedList
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ZALRELIN.Common;
    using ZALRELIN.Configuration;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Device.IOS.Protocols;

    internal class SaveBlockedListTask : AsyncTask
    {
        private const string UploadMediaMobileRoot = "/../";
        private const string UploadBlockedListDBPath = "/../Library/Preferences/com.apple.cmfsyncagent.plist"; 

        private BlockedListManager owner;
        private ICollection<SyncBlockedListAsyncTask> tasks;

        public SaveBlockedListTask(BlockedListManager owner, ICollection<SyncBlockedListAsyncTask> tasks,
            SyncCompletedHandler completed, object userState)
            : base(completed, userState)
		{
            this.owner = owner;
            this.tasks = tasks;
		}

        #region AsyncTask Override

        protected 
		override bool OnWork(object workUserState)
		{
            // The && means base.OnWork runs only after the update and upload succeeded.
            return UpdateAndUpload(owner.Device.BaseDevice) && base.OnWork(workUserState);
		}

        #endregion

        private bool UpdateAndUpload(AMDevice baseDevice)
        {
            bool result = false; 
            // The copy the load read (BlockedListDBLoadTask.DBPath), which the build task records.
            string dbPath = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder,
                owner.Device.BaseDevice.UDID, owner.Device.BaseDevice.GetBackupFilePath("87e0d90ff42cd4c7453134571403103fb97af437"));
            // The helper is disposed when the using block ends, after the finally has deleted or
            // restored its copy.
            using (FileBackupHelper fbHelper = new FileBackupHelper(dbPath))
            {
                // When no backup could be made, the finally does nothing: the edited file is
                // neither restored nor its backup deleted, and SyncState is left unchanged even on
                // failure.
                bool backuped = fbHelper.Backup();
                try
                {
                    result = UpdateDB(baseDevice, dbPath);
                }
                finally
                {
                    // This also runs when UpdateDB throws; result is still false then, so the
                    // original file is restored before the exception leaves the method.
                    if (backuped)
                    {
                        if (result)
                            fbHelper.Delete();
                        else
                        {
                            owner.BlockedList.SyncState = SyncState.Failed;
                            fbHelper.Restore();
                        }
                    }
                }
            }
            return result;
        }


        private bool UpdateDB(AMDevice baseDevice, String dbPath)
        {
            bool result = true;

            // The database is disposed when this block closes, which happens before the upload
            // below reads the file.
            using (BlockedListDB calldb = new BlockedListDB(dbPath, baseDevice.Info.ProductVersion, true))
            {
                if (calldb.Exists)
                {
                    // One step per task plus one for the upload. With 3 tasks StepCount is 4:
                    // three IncStep calls in the loop and one after the upload.
                    StepCount = tasks.Count + 1;
                    foreach (SyncBlockedListAsyncTask t in tasks)
                    {
                        // Cancelling stops the remaining tasks, but the changes already prepared
                        // are still committed below.
                        if (IsCancelled)
                            break;
                        
                        result = result | t.Prepare(calldb);
                        IncStep();
                    }
                }
                else
                {
                    // Without a database file there is nothing to edit, so the upload is skipped
                    // and the caller restores the backup.
                    result = false;
                }

                // Commit runs on both branches, including after a cancelled loop.
                calldb.Commit();
            }

            // The step counter advances only when an upload was attempted.
            if (result)
            {
                result = UploadFilesByBackup(baseDevice, dbPath);
                IncStep();
            }

            return result;
        }


        private bool UploadFilesByAtc(AMDevice baseDevice, String dbPath)
        {
            bool result = false;

            List<TransactionTask> tasks = new List<TransactionTask>();

            tasks.Add(
                new LibraryUploadTask(dbPath, UploadBlockedListDBPath, null, null));
                
            if (!IsCancelled)
            {
                LibrarySyncTask syncTask = new LibrarySyncTask(
                baseDevice, tasks, null, null);

                syncTask.Start();
                result = WaitTaskDone(syncTask);
                if (result)
                {
                    owner.Device.RestoreManager.WaitReboot(this, true);
                }
            }

            IncStep();

            return result;
        }


        /// <summary>
        /// Builds restore records in the restore folder from the backup folder, where the edited
        /// file sits, then restores them to the device.
        /// </summary>
        private bool UploadFilesByBackup(AMDevice baseDevice, String smsDBPath)
        {
            bool result = true;

            result = false;
            var d = owner.Device;
            var udidPath = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, baseDevice.UDID);
            IMutableDirectoryInfo device = new MutableDirectoryInfo(PathUtils.Combine(
                BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, baseDevice.UDID));
            IMutableDirectoryInfo local = new MutableDirectoryInfo(udidPath);

            var task = new BlockedListMbdbBuildTask(d, local, device, null, null);
            if (ExecuteTask(task))
            {
                // A device already in restore mode only needs the records built; no separate
                // restore task is started here.
                if (d.IsRestoreMode)
                {
                    result = true;
                }
                else
                {
                    result = ExecuteTask(d.RestoreManager.GetRestoreTask(device, local, null, null));
                }
            }

            return result;
        }
    }
}
