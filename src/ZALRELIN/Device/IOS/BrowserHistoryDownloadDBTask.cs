/*
 * Makes sure a current local copy of the browser history database exists before it is parsed.
 * OnWork fetches the device's user databases into the temp folder for the device UDID when the
 * local file is missing, empty or older than the parent task's start time; otherwise it reuses the
 * file. GetLocalDBPath builds the same path the backup handler writes to, and BrowserHistoryDBPath
 * exposes that path to later tasks.
 */
using System;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.IOS.Contacts;
using System.IO;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    class BrowserHistoryDownloadDBTask : AsyncTask
    {
        BrowserHistoryManager owner;
        SyncLoadKind loadKind;
		string browserHistoryDBPath;
        DateTime parentTaskStartTime;

        public BrowserHistoryDownloadDBTask(BrowserHistoryManager owner, SyncLoadKind loadKind, DateTime parentTaskStartTime, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadKind = loadKind;
            this.parentTaskStartTime = parentTaskStartTime;
        }

        protected override bool OnWork(object workUserState)
        {
            bool needUpdate = false;
			AMDevice baseDevice = this.Owner.Device.BaseDevice;
			browserHistoryDBPath = GetLocalDBPath(baseDevice);
            FileInfo historyDB = new FileInfo(browserHistoryDBPath);
            if (historyDB.Exists && historyDB.Length > 0)
            {
                // A file written before the parent task started counts as stale. With a start of
                // 10:00, a copy from 09:50 is fetched again and one from 10:01 is kept.
                needUpdate = historyDB.LastWriteTime < parentTaskStartTime;
            }
            else
            {
                needUpdate = true;
            }
            if (needUpdate)
            {
                string localpath = PathUtils.Combine(IOSConfig.LocalTempPath, baseDevice.UDID);
                GetUserDatabasesTask task = new GetUserDatabasesTask(owner.Device, AMDeviceResKey.MediaSync, localpath, null, null);
                base.ExecuteTask(task, 1d);
                // FileInfo caches Exists and Length, so Refresh is needed to see the downloaded
                // file.
                historyDB.Refresh();
            }

            // Success means a non-empty file exists after any download, whatever the download task
            // itself reported.
            return historyDB.Exists && historyDB.Length >= 1;
        }

		public static string GetLocalDBPath(AMDevice device)
		{
			string localpath = PathUtils.Combine(IOSConfig.LocalTempPath, device.UDID);
			string dbPath;
			// Major version 8 and up, major version 7, and earlier versions each look for the file
			// name the backup handler fetches for them.
			if (device.Info.ProductVersion.Major >= 8)
			{
				//ios 8 clour 浏览器历史记录 db
				dbPath = PathUtils.Combine(localpath, device.GetBackupFilePath("e74113c185fd8297e140cfcf9c99436c5cc06b57"));
			}
			else if (device.Info.ProductVersion.Major >= 7)
			{
				dbPath = PathUtils.Combine(localpath, device.GetBackupFilePath("ed50eadf14505ef0b433e0c4a380526ad6656d3a"));
			}
			else
			{
				dbPath = PathUtils.Combine(localpath, device.GetBackupFilePath("1d6740792a2b845f4c1e6220c43906d7f0afe8ab"));
			}
			return dbPath;
		}

        public BrowserHistoryManager Owner
        {
            get { return owner; }
        }

		public string BrowserHistoryDBPath
		{
			get { return browserHistoryDBPath; }
		}
    }
}
