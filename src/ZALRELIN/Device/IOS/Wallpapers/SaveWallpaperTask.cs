/*
 * Applies a batch of wallpaper sync tasks to the local wallpaper database and sends the result
 * back to the device through a backup restore. OnWork calls UpdateAndUpload, which opens
 * WallpaperDB in the device's folder under the default backup directory. It runs each task's
 * Prepare in collection order and commits. Then it builds backup records with
 * WallpaperMbdbBuildTask and runs a restore task unless the device is already in restore mode. A
 * missing database fails the run before any upload. Progress counts one step per task plus one for
 * the upload.
 */
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Wallpapers
{
    /// <summary>
    /// 同步壁纸数据的后台任务。
    /// </summary>
    class SaveWallpaperTask : AsyncTask
    {
        const string UploadMediaMobileRoot = "/../";
        const string UploadWallpaperDBPath = "/../Library/Preferences/com.apple.springboard.plist";
        WallpaperSettingManager owner;
        /// <summary>
        /// Tasks are prepared in this collection's enumeration order against the same open
        /// database.
        /// </summary>
        ICollection<SyncWallpaperAsyncTask> tasks;
        public SaveWallpaperTask(WallpaperSettingManager owner, ICollection<SyncWallpaperAsyncTask> tasks, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.tasks = tasks;
        }

        bool UpdateAndUpload(AMDevice baseDevice)
        {
            // The database folder is the device's UDID folder under the default backup directory.
            // The same folder later becomes the local root of the upload.
            string dbDir = Path.Combine(Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, this.owner.Device.BaseDevice.UDID);
            return this.UpdateDB(baseDevice, dbDir);
        }

        bool UpdateDB(AMDevice baseDevice, string dbDir)
        {
            bool isSuccess = true;

            using (WallpaperDB db = new WallpaperDB(dbDir, baseDevice.Info.ProductVersion, baseDevice.Info.ScreenSize, true))
            {
                if (db.Exists)
                {
                    this.StepCount = this.tasks.Count + 1;

                    foreach (SyncWallpaperAsyncTask task in this.tasks)
                    {
                        // Cancellation stops before the next task, but tasks already prepared are
                        // still committed below.
                        if (this.IsCancelled)
                        {
                            break;
                        }

                        bool isTmpSucceed = task.Prepare(db);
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
            }

            if (isSuccess)
            {
                // The upload step is counted after the upload returns, whatever its result.
                isSuccess = this.UploadFilesByBackup(baseDevice, dbDir);
                this.IncStep();
            }

            return isSuccess;
        }

        bool UploadFilesByAtc(AMDevice baseDevice, string dbPath)
        {
            bool isSuccess = false;

            List<TransactionTask> plan = new List<TransactionTask>();

            plan.Add(new LibraryUploadTask(dbPath, UploadWallpaperDBPath, null, null));

            if (!this.IsCancelled)
            {
                LibrarySyncTask task = new LibrarySyncTask(baseDevice, plan, null, null);
                task.Start();
                isSuccess = this.WaitTaskDone(task);

                if (isSuccess)
                {
                    this.owner.Device.RestoreManager.WaitReboot(this, false);
                }
            }

            this.IncStep();

            return isSuccess;
        }

        bool UploadFilesByBackup(AMDevice baseDevice, string smsDBPath)
        {
            bool isSuccess = true;

            isSuccess = false;

            #region
            IOSDevice device = this.owner.Device;
            string workWallpaperDir = Path.Combine(Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, baseDevice.UDID);
            // The remote root is the device's folder under the default restore directory. The
            // local root is the backup folder that was just edited.
            MutableDirectoryInfo remoteDirRoot = new MutableDirectoryInfo(Path.Combine(
                    Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSRestoreFolder, baseDevice.UDID));

            MutableDirectoryInfo localDirRoot = new MutableDirectoryInfo(workWallpaperDir);
            WallpaperMbdbBuildTask mbdbBuilder = new WallpaperMbdbBuildTask(device, localDirRoot, remoteDirRoot, null, null);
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
            #endregion

            return isSuccess;
        }


        protected override bool OnWork(object workUserState)
        {
            AMDevice baseDevice = this.owner.Device.BaseDevice;

            // base.OnWork runs only after a successful update and upload, because &&
            // short-circuits.
            return this.UpdateAndUpload(baseDevice) && base.OnWork(workUserState);
        }
    }
}
