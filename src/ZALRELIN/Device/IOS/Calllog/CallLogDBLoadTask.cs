/*
 * Makes sure a local copy of the device's call-history database exists and is recent, fetching it
 * from the device when it is missing, empty or older than the parent task, then records its size
 * on the owning CallManager. The constructor captures the device OS version, which CalllogDBPath
 * uses to choose the backup file key resolved under the per-device backup folder. OnWork reads
 * that path, decides whether the copy is stale, and runs a GetUserDatabasesTask as a child step
 * only when it is.
 */
namespace ZALRELIN.Device.IOS.Calllog
{
    using System;
    using System.Data.SQLite;
    using System.IO;
    using ZALRELIN.Configuration;
    using ZALRELIN.Device.IOS.Protocols;

    internal class CallLogDBLoadTask : AsyncTask
    {
        /// <summary>
        /// Backup file keys handed to GetBackupFilePath: the first when the OS major version is 8
        /// or higher, the second otherwise.
        /// </summary>
        private const string CalllogDBPathIOS8 = "5a4935c78a5255723f707230a451d79c540d2741";
        private const string CalllogDBPathIOS7 = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";

        private CallManager owner;
        private SyncLoadKind loadKind;
        private Version osVersion;
        public CallLogDBLoadTask(CallManager owner, SyncLoadKind loadKind, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadKind = loadKind;

            osVersion = owner.Device.BaseDevice.Info.ProductVersion;
        }

        protected override bool OnWork(object workUserState)
        {
            var calllogFile = new FileInfo(this.CalllogDBPath);
            bool isFileDirty;
            if (calllogFile.Exists && calllogFile.Length > 0)
            {
                // The copy counts as fresh only if it was written no more than 10 seconds before
                // the parent task started; a file written 4 seconds before the start is reused,
                // one written 30 seconds before is fetched again.
                isFileDirty = calllogFile.LastWriteTime < this.ParentTaskStartTime - TimeSpan.FromSeconds(10);
            }
            else
            {
                isFileDirty = true;
            }

            bool success = !isFileDirty;
            if (isFileDirty)
            {
                var device = owner.Device.BaseDevice;
                string destPath = PathUtils.Combine(IOSConfig.LocalTempPath, device.UDID);

                GetUserDatabasesTask relatedTask = new GetUserDatabasesTask(owner.Device, AMDeviceResKey.HomeDomainLibraryCallHistory, destPath, null, null);

                success = base.ExecuteTask(relatedTask, null, default(TaskStep), 1d);
                // Refresh so Exists and Length describe the file after the download rather than
                // the cached state from before it.
                calllogFile.Refresh();
            }

            if (success && calllogFile.Exists)
                this.owner.DBSize = calllogFile.Length;

            // DBSize is set even for a zero-length file, but the task reports success only for a
            // non-empty file.
            return success && calllogFile.Exists && calllogFile.Length > 0;
        }

        public string CalllogDBPath
        {
            get
            {
                var backupDir = PathUtils.Combine(BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, owner.Device.BaseDevice.UDID);
                string calllogDBPath;
                if (osVersion.Major >= 8)
                    calllogDBPath = PathUtils.Combine(backupDir, owner.Device.BaseDevice.GetBackupFilePath(CalllogDBPathIOS8));
                else
                    calllogDBPath = PathUtils.Combine(backupDir, owner.Device.BaseDevice.GetBackupFilePath(CalllogDBPathIOS7));
                return calllogDBPath;
            }
        }
    }
}
