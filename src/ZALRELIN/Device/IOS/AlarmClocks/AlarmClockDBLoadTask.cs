/*
 * Makes sure a recent, non-empty copy of the alarm-clock database sits in the local backup folder
 * before it is read. OnWork reuses the file at DBPath when it is fresh enough. Otherwise it runs
 * GetUserDatabasesTask for the alarm resource and checks the file again. On success it stores the
 * file size on the owning AlarmClockManager, and it reports success only if the file ends up
 * existing and non-empty.
 */
using System;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.IOS.AlarmClocks
{
    class AlarmClockDBLoadTask : AsyncTask
    {
        private AlarmClockManager owner;
        private SyncLoadKind loadKind;
        private System.Version osVersion;

        public AlarmClockDBLoadTask(AlarmClockManager owner, SyncLoadKind loadKind, SyncCompletedHandler completed, Object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadKind = loadKind;
            // The version is read once here; DBPath's first branch tests this copy.
            osVersion = owner.Device.BaseDevice.Info.ProductVersion;
        }

        protected override bool OnWork(object workUserState)
        {
            bool isUpdate;
            System.IO.FileInfo dbfile = new System.IO.FileInfo(DBPath);
            if (dbfile.Exists && dbfile.Length > 0)
            {
                // A file counts as stale only if it was last written more than 10 seconds before
                // the parent task started. With the parent starting at T, a file written at T-5s
                // is reused, and one written at T-30s is fetched again.
                isUpdate = dbfile.LastWriteTime < ParentTaskStartTime - TimeSpan.FromSeconds(10);
            }
            else
            {
                // A missing or zero-length file always triggers a fetch.
                isUpdate = true;
            }
            bool ret = !isUpdate;
            if (isUpdate)
            {
                var dev = owner.Device.BaseDevice;
                var temp = System.IO.PathUtils.Combine(IOSConfig.LocalTempPath, dev.UDID);
                var task = new GetUserDatabasesTask(owner.Device, AMDeviceResKey.ALARM, temp, null, null);
                ret = this.ExecuteTask(task);
                // Refresh makes Exists and Length reflect what the fetch wrote, not the state
                // cached when dbfile was created.
                dbfile.Refresh();
            }

            if (ret && dbfile.Exists)
            {
                // DBSize is left unchanged when the fetch fails or the file is absent.
                owner.DBSize = dbfile.Length;
            }
            return ret && dbfile.Exists && dbfile.Length > 0;
        }

        public string DBDir
        {
            get
            {
                return System.IO.PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, owner.Device.BaseDevice.UDID);
            }
        }
        public string DBPath
        {
            get
            {
                string dbfile = System.IO.PathUtils.Combine(DBDir, owner.Device.BaseDevice.GetBackupFilePath("f30d6ef41c65177e0d949cbbefa7e114bb39a212"));
                // The result is the device's UDID folder under the default backup folder, combined
                // with the backup file path of the key matching the OS version. It uses the same
                // version tests and keys as AlarmClockBackupHandler.
                if (osVersion.Major >= 12)
                {
                    dbfile = System.IO.PathUtils.Combine(DBDir, owner.Device.BaseDevice.GetBackupFilePath("cc723e4537a6d5120fb720dda7dd18b10f3f4a97"));
                }
                else if (owner.Device.BaseDevice.Info.ProductVersion >= new System.Version(9, 3, 0))
                {
                    dbfile = System.IO.PathUtils.Combine(DBDir, owner.Device.BaseDevice.GetBackupFilePath("10d00bb4c9eddd89f462d1d19a1e0b352870d738"));
                }
                else if (owner.Device.BaseDevice.Info.ProductVersion.Major >= 9)
                {
                    dbfile = System.IO.PathUtils.Combine(DBDir, owner.Device.BaseDevice.GetBackupFilePath("38a7bc2f8af43c0fbe14088e46608261a45868c0"));
                }
                else if (owner.Device.BaseDevice.Info.ProductVersion.Major >= 7)
                {
                    dbfile = System.IO.PathUtils.Combine(DBDir, owner.Device.BaseDevice.GetBackupFilePath("d17178b36c7ed04b7da6802ac579c9bb5edc4892"));
                }
                else
                {
                    dbfile = System.IO.PathUtils.Combine(DBDir, owner.Device.BaseDevice.GetBackupFilePath("40f85bf64e662a9fad385d4ae4c56352a2355443"));
                }
                return dbfile;
            }
        }
    }
}
