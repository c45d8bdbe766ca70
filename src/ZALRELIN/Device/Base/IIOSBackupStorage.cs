using System;
using ZALRELIN.Device.IOS;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// An iOS backup on the local disk (a folder named by the device's UDID, files named by file
    /// id): where a device file is, and the backup's manifest.
    /// </summary>
    public interface IIOSBackupStorage
    {
        string FullName { get; }

        string UniqueDeviceID { get; }

        string Name { get; }

        Version ProductVersion { get; }

        string ProductType { get; }

        string Model { get; }

        string SerialNumber { get; }

        /// <summary>
        /// The file id of a device file: SHA-1 of "domain-relativePath".
        /// </summary>
        string GetBackupFileId(string domain, string relativePath);

        /// <summary>
        /// The full path of a backup file by its id.
        /// </summary>
        string GetBackupFilePath(string fileId);

        IMutableFileInfo GetBackupFile(string fileId);

        IBackupManifestDB GetManifestDB();

        int ThumbnailFormatKey { get; }
    }
}
