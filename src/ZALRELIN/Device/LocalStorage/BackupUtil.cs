using System.IO;

using ZALRELIN.Device.IOS.Protocols;

namespace ZALRELIN.Device.LocalStorage
{
    /// <summary>
    /// Paths and database of a device's local backup.
    /// </summary>
    internal static class BackupUtil
    {
        /// <summary>
        /// The device's backup folder (<see cref="BackupSettings.RootPath"/>/unique id), the
        /// database file named <paramref name="backupName"/> in it, and that name relative to the
        /// folder.
        /// </summary>
        public static void GetDatabasePaths(AMDeviceInfo deviceInfo, string backupName, out string relativeDBPath, out string backupPath, out string dataBasePath)
        {
            relativeDBPath = backupName;
            backupPath = Path.Combine(BackupSettings.RootPath, deviceInfo.UniqueId);
            dataBasePath = Path.Combine(backupPath, relativeDBPath);
        }

        /// <summary>
        /// The device path of a backed-up file: an absolute path with '/' separators, e.g.
        /// "Media\DCIM\1.jpg" gives "/Media/DCIM/1.jpg".
        /// </summary>
        public static string GetDevicePath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return "/";
            }
            string path = filePath.Replace('\\', '/');
            return path.StartsWith("/") ? path : "/" + path;
        }

        /// <summary>
        /// Opens the backup database (read-only unless <paramref name="writable"/>); the result
        /// tells by IsOpen whether that worked.
        /// </summary>
        public static DBManager OpenDatabase(AMDeviceInfo deviceInfo, string dataBasePath, bool writable)
        {
            return new DBManager(dataBasePath, writable);
        }
    }
}
