/*
 * Makes sure a non-empty local copy of the voicemail database is on disk before it is read. OnWork
 * checks the backup file in the device's folder under the default iOS backup directory. If that
 * file is missing, empty or older than the parent task, it runs GetUserDatabasesTask for the
 * voicemail resource and re-reads the file's state. It succeeds only if any needed fetch succeeded
 * and the file now exists with data.
 */
using System;
using System.IO;

using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Device.IOS.Protocols;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS.VoiceMail
{
    /// <summary>
    /// Load voicemail databases.
    /// </summary>
    internal class VoicemailDBLoadTask : AsyncTask
    {
        VoicemailManager owner;
        SyncLoadKind loadKind;
        Version osVersion;

        public VoicemailDBLoadTask(VoicemailManager owner, SyncLoadKind loadKind, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.owner = owner;
            this.loadKind = loadKind;
            this.osVersion = owner.Device.BaseDevice.Info.ProductVersion;
        }

        protected override bool OnWork(object workUserState)
        {
            bool isRequireLoad;
            FileInfo fileInfo = new FileInfo(this.VoicemailDBPath);
            if (fileInfo.Exists && fileInfo.Length > 0)
            {
                // A file written before the parent task started counts as stale. For example, a
                // file written 5 seconds before that start is fetched again.
                isRequireLoad = fileInfo.LastWriteTime < this.ParentTaskStartTime;
            }
            else
            {
                isRequireLoad = true;
            }

            bool isSuccess = !isRequireLoad;
            if (isRequireLoad)
            {
                AMDevice baseDevice = this.owner.Device.BaseDevice;

                string localVoicemailDir = Path.Combine(IOSConfig.LocalTempPath, baseDevice.UDID);
                GetUserDatabasesTask task = new GetUserDatabasesTask(this.owner.Device, AMDeviceResKey.VoicemailSound,localVoicemailDir, null, null);
                isSuccess = this.ExecuteTask(task, 1);

                // FileInfo caches Exists and Length, so without Refresh the final check would
                // still see the state from before the fetch.
                fileInfo.Refresh();
            }

            return isSuccess && fileInfo.Exists && fileInfo.Length>0;
        }

        public string VoicemailDBPath
        {
            get
            {
                // The device's UDID folder is joined with the backup name that GetBackupFilePath
                // returns for the given identifier.
                return Path.Combine(Path.Combine(Configuration.BaseConfig.Instance.WorkingDirectory.DefaultIOSBackupFolder, this.owner.Device.BaseDevice.UDID), this.owner.Device.BaseDevice.GetBackupFilePath("992df473bbb9e132f4b3b6e4d33f72171e97bc7a"));
            }
        }
    }
}
