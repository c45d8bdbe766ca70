using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Restores the backup in the source folder (e.g. DefaultIOSRestoreFolder/UDID) to the device
    /// over mobilebackup2. Before the request the folder gets its manifest, written from the
    /// restore manager's records (the *MbdbBuildTask classes added them and copied their files
    /// into the folder), with Manifest.plist and Status.plist; the device then asks for the
    /// backup's files, the host sends them from the folder, and the device reboots.
    /// </summary>
    internal class RestoreTask : BackupTask
    {
        private readonly IOSDevice iosDevice;
        private readonly string password;
        private readonly AppleRestoreOptions restoreOptions;

        public RestoreTask(IOSDevice device, IDirectoryInfoSource source, IDirectoryStorage storage, string password,
            AppleRestoreOptions restoreOptions, SyncCompletedHandler completed, object userState)
            : base(device.BaseDevice, source, storage, AppleBackupOptions.None, completed, userState)
        {
            this.iosDevice = device;
            this.password = password;
            this.restoreOptions = restoreOptions;
        }

        /// <summary>
        /// Whether the device reboots after the restore (it does when it succeeded with
        /// RestoreShouldReboot).
        /// </summary>
        public bool WillReboot
        {
            get { return IsSuccess && (restoreOptions & AppleRestoreOptions.RestoreShouldReboot) == AppleRestoreOptions.RestoreShouldReboot; }
        }

        /// <summary>
        /// Writes the manifest of the restore manager's records into the folder (a folder with a
        /// manifest of its own and no records keeps it), then Manifest.plist and Status.plist when
        /// missing. Without records and without a manifest there is nothing to restore.
        /// </summary>
        protected override bool OnPrepare()
        {
            Source.Create();
            if (iosDevice.RestoreManager.ManifestFiles.Count > 0)
            {
                if (!ExecuteTask(new ManifestBuildTask(iosDevice, Source)))
                {
                    ErrorText = "Write the restore manifest failed";
                    return false;
                }
            }
            else if (!Source.GetFile("Manifest.db").Exists && !Source.GetFile("Manifest.mbdb").Exists)
            {
                ErrorText = "Nothing to restore in " + Source.FullName;
                Loger.WriteLine(ErrorText, LogLevel.Error);
                return false;
            }
            IMutableFileInfo manifestPlist = Source.GetFile("Manifest.plist");
            if (!manifestPlist.Exists)
            {
                BackupService.GetManifestPlist(Device).Save(manifestPlist.FullName, NSPropertyListFormat.Binary);
            }
            IMutableFileInfo statusPlist = Source.GetFile("Status.plist");
            if (!statusPlist.Exists)
            {
                NSDictionary status = new NSDictionary();
                status.Add("BackupState", "new");
                status.Add("Date", DateTime.UtcNow);
                status.Add("IsFullBackup", false);
                status.Add("SnapshotState", "finished");
                status.Add("UUID", Device.UDID);
                status.Add("Version", "3.3");
                status.Save(statusPlist.FullName, NSPropertyListFormat.Binary);
            }
            return true;
        }

        protected override bool SendRequest(BackupService service)
        {
            return service.StartRestore(password, restoreOptions);
        }

        protected override bool OnCheckBackupFile(string fileName, string hashFileName, ref string outFileName)
        {
            return false;
        }

        protected override bool OnCheckIncBackupFile(string domain, string fileName, string hashFileName)
        {
            return false;
        }

        /// <summary>
        /// Adds the setup assistant's record (from iOS 10, so that the restored device does not
        /// show the setup again) and writes all records of the restore manager into the folder's
        /// Manifest.db (Manifest.mbdb before iOS 10), anew.
        /// </summary>
        private sealed class ManifestBuildTask : MbdbBuildTask
        {
            public ManifestBuildTask(IOSDevice device, IMutableDirectoryInfo folder)
                : base(device, folder, folder, null, null)
            {
            }

            protected override bool OnWork(object workUserState)
            {
                return CreatePurplebuddy(localsource.FullName) && ExecuteTask(CreateMbdb(true));
            }
        }
    }
}
