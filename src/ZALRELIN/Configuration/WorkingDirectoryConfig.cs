using System.IO;

namespace ZALRELIN.Configuration
{
    /// <summary>
    /// The local folders the device layer works in: where device backups are kept and read
    /// (settings BACKUP_DIR), where restores are staged (RESTORE_DIR), and the cache of files
    /// fetched from the device (CACHE_DIR). By default they sit in the app's data folder.
    /// </summary>
    public class WorkingDirectoryConfig
    {
        private readonly string defaultIOSBackupFolder;
        private readonly string defaultIOSRestoreFolder;
        private readonly string cachePath;

        public WorkingDirectoryConfig(string appDataPath)
        {
            this.defaultIOSBackupFolder = AppSettings.Get("BACKUP_DIR", Path.Combine(appDataPath, "Backup"));
            this.defaultIOSRestoreFolder = AppSettings.Get("RESTORE_DIR", Path.Combine(appDataPath, "Restore"));
            this.cachePath = AppSettings.Get("CACHE_DIR", Path.Combine(appDataPath, "Cache"));
        }

        /// <summary>Folder of the device backups, one folder per device UDID below it.</summary>
        public string DefaultIOSBackupFolder
        {
            get { return defaultIOSBackupFolder; }
        }

        /// <summary>Folder where a restore is put together, one folder per device UDID below it.</summary>
        public string DefaultIOSRestoreFolder
        {
            get { return defaultIOSRestoreFolder; }
        }

        /// <summary>Folder of temporary copies of device files.</summary>
        public string iOSCachePath
        {
            get { return cachePath; }
        }
    }
}
