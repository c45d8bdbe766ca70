/*
 * Makes sure a local copy of the device's bookmarks database exists and decides whether it is
 * usable. OnWork builds the local path under the backup folder. It treats the file as needing a
 * download when it is missing, empty or written before the parent task started, and in that case
 * runs a GetUserDatabasesTask into a temp folder. It then records the file size on the owner, and
 * BookmarkDBPath gives callers the path afterwards.
 */
using System;
using ZALRELIN.Device.IOS.Protocols;
using System.IO;
using ZALRELIN.Common;

/* 下载safari.db任务 */
namespace ZALRELIN.Device.IOS
{
    class BookmarkDownloadDBTask : AsyncTask
    {
        private BookmarkManager owner;
        private string bookmarkDBPath;
        private SyncLoadKind loadKind;

        private DateTime parentTaskStartTime;

        public BookmarkDownloadDBTask(BookmarkManager owner, 
            SyncLoadKind loadKind, 
            DateTime parentTaskStartTime,
            SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadKind = loadKind;
            this.parentTaskStartTime = parentTaskStartTime;
        }

        protected override bool OnWork(object workUserState)
        {
            bool newFile;
            AMDevice device = Owner.Device.BaseDevice;
            bookmarkDBPath = GetLocalDBPath(device);

            FileInfo dbInfo = new FileInfo(bookmarkDBPath);
            if (dbInfo.Exists && dbInfo.Length > 0)
            {
                // A file written before the parent task started is stale and must be fetched
                // again; a file written during this run is reused as it is.
                newFile = (dbInfo.LastWriteTime < this.parentTaskStartTime);
            }
            else
            {
                newFile = true;
            }

            bool hasOldDBFile = !newFile;

            // ReloadAll skips the download, so a stale or missing file leaves hasOldDBFile false
            // and the task returns false.
            if (newFile && loadKind != SyncLoadKind.ReloadAll)
            {
                string localDownLoadFolder = PathUtils.Combine(IOSConfig.LocalTempPath,
                            device.UDID);

                GetUserDatabasesTask downLoadTask = new GetUserDatabasesTask(owner.Device,
                    AMDeviceResKey.VirtualDevice_DE, localDownLoadFolder, null, null
                );

                // A successful download counts as having the file. Refresh makes dbInfo read the
                // file system again, because FileInfo caches Exists and Length.
                hasOldDBFile = base.ExecuteTask(downLoadTask, 1);

                dbInfo.Refresh();
            }

            if (hasOldDBFile && dbInfo.Exists)
                owner.DBSize = dbInfo.Length;

            // Files under 1024 bytes are rejected. For example, a 600-byte file sets DBSize to 600
            // but still makes the task return false.
            return hasOldDBFile && dbInfo.Exists && dbInfo.Length >= 1024;
        }

        /// <summary>
        /// Joins the default iOS backup folder, the device UDID, and the device's backup-relative
        /// path for the bookmarks file key.
        /// </summary>
        public static string GetLocalDBPath(AMDevice device)
        {
            return PathUtils.Combine(
                PathUtils.Combine(Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder,
                        device.UDID),
                        device.GetBackupFilePath("d1f062e2da26192a6625d968274bfda8d07821e4"));
        }

        public BookmarkManager Owner
        {
            get
            {
                return owner;
            }
        }

        public string BookmarkDBPath
        {
            get
            {
                return bookmarkDBPath;
            }
        }
    }
}
