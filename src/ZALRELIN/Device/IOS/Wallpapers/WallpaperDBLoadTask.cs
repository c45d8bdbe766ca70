/*
 * Makes sure a non-empty local copy of the wallpaper database is on disk and records its size on
 * the owner. OnWork checks the backup file in the device's UDID folder under the default backup
 * directory. If that file is missing, empty or clearly older than the parent task, it runs
 * GetUserDatabasesTask for the wallpaper resource as a Get step and re-reads the file's state. It
 * succeeds only if any needed fetch succeeded and the file now holds data.
 */
using System;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.Wallpapers
{
    /// <summary>
    /// Load wallpaper databases.
    /// </summary>
    internal class WallpaperDBLoadTask : AsyncTask
    {
        WallpaperSettingManager owner;
        SyncLoadKind loadKind;
        Version osVersion;

        public WallpaperDBLoadTask(WallpaperSettingManager owner, SyncLoadKind loadKind, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadKind = loadKind;
            this.osVersion = owner.Device.BaseDevice.Info.ProductVersion;
        }

        protected override bool OnWork(object workUserState)
        {
            bool isRequireLoad;
            // The file name is the backup name that GetBackupFilePath returns for the identifier,
            // placed under DBPath.
            string dbPath = Path.Combine(this.DBPath, this.owner.Device.BaseDevice.GetBackupFilePath("662bc19b13aecef58a7e855d0316e4cf61e2642b"));
            FileInfo fileInfo = new FileInfo(dbPath);
            if (fileInfo.Exists && fileInfo.Length > 0)
            {
                // A 10-second margin lets a recent file be reused. For example, a file written 5
                // seconds before the parent started is kept, while one written 15 seconds before
                // is fetched again.
                isRequireLoad = fileInfo.LastWriteTime < this.ParentTaskStartTime - TimeSpan.FromSeconds(10.0);
            }
            else
            {
                isRequireLoad = true;
            }


            bool isSuccess = !isRequireLoad;
            if (isRequireLoad)
            {
                AMDevice baseDevice = this.owner.Device.BaseDevice;

                string localWallpaperDir = Path.Combine(IOSConfig.LocalTempPath, baseDevice.UDID);
                GetUserDatabasesTask task = new GetUserDatabasesTask(this.owner.Device, AMDeviceResKey.MobileWallpaper, localWallpaperDir, null, null);
                isSuccess = this.ExecuteTask(task, null, TaskStep.Get, 1);

                // Refresh is needed because FileInfo caches Exists and Length from before the
                // fetch.
                fileInfo.Refresh();
            }


            if (isSuccess && fileInfo.Exists)
            {
                // DBSize is set whenever the file exists after a successful check, even when its
                // length is 0 and the task then fails.
                this.owner.DBSize = fileInfo.Length;
            }

            return isSuccess && fileInfo.Exists && fileInfo.Length>0;
        }

        public string DBPath
        {
            get
            {
               return Path.Combine(Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, this.owner.Device.BaseDevice.UDID);
            }
        }
    }
}
