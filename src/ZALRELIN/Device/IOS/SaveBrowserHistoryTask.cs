/*
 * Applies queued browser-history changes to a local copy of the device's history database, then
 * pushes the result back by restoring from a built backup. OnWork runs UpdateAndUpload first and
 * the base work only after it succeeds. UpdateAndUpload keeps a backup of the local database file
 * and lets each queued SyncBrowserHistoryAsyncTask prepare its change against the opened database.
 * It then builds a restore manifest and restores it to the device. On failure it marks the history
 * list Failure and puts the saved file back. Cancellation stops preparing further tasks, but the
 * database update is still ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS
{
    internal class SaveBrowserHistoryTask : AsyncTask
    {
        /// <summary>
        /// Supplies the device, and the history list whose SyncState is set to Failure when an
        /// update fails.
        /// </summary>
        BrowserHistoryManager owner;
        /// <summary>
        /// The queued history changes, applied to the database in the collection's enumeration
        /// order.
        /// </summary>
        ICollection<SyncBrowserHistoryAsyncTask> tasks;

        public SaveBrowserHistoryTask(BrowserHistoryManager owner, ICollection<SyncBrowserHistoryAsyncTask> tasks,
            SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.tasks = tasks;
        }

        private bool UpdateAndUpload(AMDevice baseDevice)
        {
            Boolean rst = false;
            string dbPath = BrowserHistoryDownloadDBTask.GetLocalDBPath(baseDevice);
            using (FileBackupHelper bk = new FileBackupHelper(dbPath))
            {
                // When no backup copy was made, the finally block does nothing, whatever the
                // result.
                Boolean isRecoverDB = bk.Backup();
                try
                {
                    rst = UpdateDB(baseDevice, dbPath);
                }
                finally
                {
                    if (isRecoverDB)
                    {
                        if (rst == true)
                        {
                            // After success the copy is no longer needed. After failure it is
                            // deleted only once the restore has worked, so a failed restore keeps
                            // the copy.
                            bk.Delete();
                        }
                        else
                        {
                            owner.Histories.SyncState = SyncState.Failure;
                            if (bk.Restore())
                            {
                                bk.Delete();
                            }
                        }
                    }
                }
            }

            return rst;
        }

        private Boolean UpdateDB(AMDevice baseDevice, string dbPath)
        {
            Boolean success = true;
            Boolean hasAtc23 = baseDevice.Info.HasAtcBackDoor;
            using (IBrowserHistoryDB db = BrowserHistoryDBParseTask.GetBrowserHistoryDB(dbPath, owner.Device.BaseDevice.Info.ProductVersion, true))
            {
                // A missing database marks the history list Failure and skips both the update and
                // the upload.
                if (db.Exists)
                {
                    db.BeginUpdate();
                    try
                    {
                        // One progress step per queued task, plus one more.
                        StepCount = tasks.Count + 1;
                        foreach (SyncBrowserHistoryAsyncTask task in tasks)
                        {
                            // On cancel the remaining tasks are not prepared, but EndUpdate still
                            // runs in the finally block.
                            if (this.IsCancelled)
                            {
                                break;
                            }
                            else
                            {
                                success |= task.Prepare(db);
                                IncStep();
                            }
                        }
                    }
                    finally
                    {
                        db.EndUpdate();
                    }
                }
                else
                {
                    owner.Histories.SyncState = SyncState.Failure;
                    success = false;
                }
            }

            if (success)
            {
                // The device copy is replaced only after the local database has been updated.
                success = UploadFilesByBackup(baseDevice, dbPath);
            }
            return success;
        }

        private bool UploadFilesByAtc(AMDevice baseDevice, string bookmarksDBPath)
        {
            Boolean rst = false;
            string bookmarksDBShm = bookmarksDBPath + "-shm";
            string bookmarksDBWal = bookmarksDBPath + "-wal";
            List<TransactionTask> tasks = new List<TransactionTask>();
            //  /../Applications/com.apple.mobilesafari/Library/Safari/History.db
            //  /../Applications/com.apple.mobilesafari/Library/Safari/History.db-wal
            //  /../Applications/com.apple.mobilesafari/Library/Safari/History.db-shm
            tasks.Add(new LibraryUploadTask(bookmarksDBPath, "/../Applications/com.apple.mobilesafari/Library/Safari/History.db", null, null));
            if (File.Exists(bookmarksDBShm))
            {
                tasks.Add(new LibraryUploadTask(bookmarksDBShm, "/../Applications/com.apple.mobilesafari/Library/Safari/History.db-shm", null, null));
            }
            else
            {
                tasks.Add(new LibraryUploadTask(new MemoryStream(), true, "/../Applications/com.apple.mobilesafari/Library/Safari/History.db-shm", null, null));
            }
            if (File.Exists(bookmarksDBWal))
            {
                tasks.Add(new LibraryUploadTask(bookmarksDBWal, "/../Applications/com.apple.mobilesafari/Library/Safari/History.db-wal", null, null));
            }
            else
            {
                tasks.Add(new LibraryUploadTask(new MemoryStream(), true, "/../Applications/com.apple.mobilesafari/Library/Safari/History.db-wal", null, null));
            }

            if (!this.IsCancelled)
            {
                LibrarySyncTask task = new LibrarySyncTask(baseDevice, tasks, null, null);
                rst = WaitTaskDone(task);
                if (rst)
                {
                    owner.Device.RestoreManager.WaitReboot(this, true);
                }
            }
            IncStep();
            return rst;
        }

        private bool UploadFilesByBackup(AMDevice baseDevice, string bookmarksDBPath)
        {
            Boolean rst = true;
            //1#如果是备份模式，也只是把数据读取出来，放到ipod，还是要还原过去
            rst = false;
            IOSDevice device = owner.Device;
            string srcRootPath = PathUtils.Combine(IOSConfig.LocalTempPath, baseDevice.UDID);
            // The manifest for the restore is built in the per-device restore folder, from the
            // files of the per-device temp folder (where the database was pulled and edited).
            MutableDirectoryInfo restoreMbdb = new MutableDirectoryInfo(PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, baseDevice.UDID));
            MutableDirectoryInfo restoreInfo = new MutableDirectoryInfo(srcRootPath);
            BrowserHistoryMbdbBuildTask taskExportMdbd = new BrowserHistoryMbdbBuildTask(device, restoreInfo, restoreMbdb, null, null);
            if (ExecuteTask(taskExportMdbd))
            {
                // In restore mode, building the manifest is enough and the restore is not run
                // here. Otherwise the restore task must also succeed.
                if (device.IsRestoreMode)
                {
                    rst = true;
                }
                else
                {
                    //2#进行文件还原，相关数据必须恢复成功
                    rst = ExecuteTask(device.RestoreManager.GetRestoreTask(restoreMbdb, restoreInfo, null, null));
                }
            }

            return rst;
        }

        protected override Boolean OnWork(object workUserState)
        {
            AMDevice baseDevice = owner.Device.BaseDevice;

            // && short-circuits, so base.OnWork runs only when the update and upload both
            // succeeded.
            return UpdateAndUpload(baseDevice)
                   && base.OnWork(workUserState);
        }
    }
}
