using System.IO;
using ZALRELIN.Common;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Restores the backup in the source folder (DefaultIOSRestoreFolder/UDID, with its manifest
    /// built from the restore manager's records) to the device over mobilebackup2: the device asks
    /// for the backup's files and the host sends them from the folder; the device then reboots.
    /// </summary>
    internal class RestoreTask : BackupTask
    {
        private readonly string password;
        private readonly AppleRestoreOptions restoreOptions;

        public RestoreTask(AMDevice device, IDirectoryInfoSource source, IDirectoryStorage storage, string password,
            AppleRestoreOptions restoreOptions, SyncCompletedHandler completed, object userState)
            : base(device, source, storage, AppleBackupOptions.None, completed, userState)
        {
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
        /// The backup must carry Manifest.plist and Status.plist beside its manifest database;
        /// Manifest.plist is written for the device when missing.
        /// </summary>
        protected override void OnPrepare()
        {
            Source.Create();
            IMutableFileInfo manifestPlist = Source.GetFile("Manifest.plist");
            if (!manifestPlist.Exists)
            {
                BackupService.GetManifestPlist(Device).Save(manifestPlist.FullName, ZALRELIN.Serialization.NSPropertyListFormat.Binary);
            }
            if (!File.Exists(Source.GetFile("Manifest.db").FullName) && !File.Exists(Source.GetFile("Manifest.mbdb").FullName))
            {
                Loger.WriteLine("Restore without a manifest in " + Source.FullName, LogLevel.Error);
            }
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
    }
}
