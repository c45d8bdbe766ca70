using System;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Options of a mobilebackup2 "Backup" request; each flag becomes one boolean of the request's
    /// Options dictionary (see BackupService.StartBackup).
    /// </summary>
    [Flags]
    public enum AppleBackupOptions
    {
        None = 0,
        BackupRestoreSystemFiles = 1,
        /// <summary>
        /// Set: the request says BackupPreserveSettings false.
        /// </summary>
        BackupPreserveSettings = 2,
        BackupPreserveCameraRoll = 4,
        /// <summary>
        /// The device sends every file instead of those changed since the manifest on the host.
        /// </summary>
        ForceFullBackup = 8,
        BackupNotifySpringBoard = 16
    }
}
