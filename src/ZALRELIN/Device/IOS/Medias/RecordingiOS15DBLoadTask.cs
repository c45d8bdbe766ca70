/*
 * Finds the voice-memo database inside the default local backup folder for the device and
 * refreshes it through a user-database backup when the copy is missing or stale. RecordingDBPath
 * exposes that path once OnWork has run.
 */
using System;
using System.IO;
using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.IOS.Medias
{
    internal class RecordingiOS15DBLoadTask : AsyncTask
    {
        /// <summary>
        /// Key passed to GetBackupFilePath to locate the database file inside the backup.
        /// </summary>
        const string recordingDB = "b39e461eaa52a8cc6117e343be5f7abc6bd9fca4";
        RecordingManageriOS15 owner;
        GetUserDatabasesTask backupTask;
        string localDBPath;

        public RecordingiOS15DBLoadTask(RecordingManageriOS15 owner, bool forceLoad, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Cancels a running backup first, so cancelling this task also stops the backup.
        /// </summary>
        public override void Cancel()
        {
            if (backupTask != null)
            {
                backupTask.Cancel();
            }

            base.Cancel();
        }

        protected override bool OnWork(object workUserState)
        {
            return LoadByBackup();
        }

        bool LoadByBackup()
        {
            AMDevice device = owner.Device.BaseDevice;
            if(device.Info.ProductVersion.Major >= 15)
            {
                // Path is the default backup folder, then the UDID, then the backup-relative path
                // of the database file.
                localDBPath = PathUtils.Combine(Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder,owner.Device.BaseDevice.UDID,owner.Device.BaseDevice.GetBackupFilePath(recordingDB));
                bool backupSucceed = false;
                bool needBackup;

                FileInfo fileInfo = new FileInfo(localDBPath);
                if(fileInfo.Exists && fileInfo.Length > 0)
                {
                    // Same 10-second freshness rule as RecordingDBLoadTask: a file older than the
                    // parent start time minus 10 s is refreshed.
                    needBackup = fileInfo.LastWriteTime < (ParentTaskStartTime - TimeSpan.FromSeconds(10));
                }
                else
                {
                    needBackup = true;
                }
                backupSucceed = !needBackup;
                if(needBackup)
                {
                    string tempDir = PathUtils.Combine(IOSConfig.LocalTempPath,device.UDID);
                    backupTask = new GetUserDatabasesTask(owner.Device,AMDeviceResKey.MediaVoiceMemos,tempDir,null,null);
                    backupSucceed = ExecuteTask(backupTask, 1);
                    fileInfo.Refresh();
                }
                // A cancelled task returns false even when the file exists.
                if (!IsCancelled)
                {
                    return backupSucceed && fileInfo.Exists && fileInfo.Length > 0;
                }
            }
            // Below major version 15 the load always fails.
            return false;            
        }

        /// <summary>
        /// Null until LoadByBackup has run on major version 15 or later.
        /// </summary>
        public string RecordingDBPath {get{return localDBPath;}}
    }
}
