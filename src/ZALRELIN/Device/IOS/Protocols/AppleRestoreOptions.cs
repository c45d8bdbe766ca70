using System;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Options of a mobilebackup2 "Restore" request (see BackupService.StartRestore).
    /// </summary>
    [Flags]
    public enum AppleRestoreOptions
    {
        None = 0,
        RestoreSystemFiles = 1,
        RestoreShouldReboot = 2,
        /// <summary>
        /// Unset: the request says RestoreDontCopyBackup true.
        /// </summary>
        RestoreCopyBackup = 4,
        /// <summary>
        /// Set: the request says RestorePreserveSettings false, so settings are restored too.
        /// </summary>
        RestoreSettings = 8,
        RemoveItemsNotRestored = 16,
        RestorePreserveCameraRoll = 32
    }
}
